/*
 * Builds Archicad JSON and product sheets from walls in the shipped data, with the wall and
 * ceiling name settings fixed in the constructor. The tests cover layer order, thickness in
 * metres, name assembly, index choice by Archicad version or override, refusal of unknown
 * materials and reading numbers independently of the current culture. The global Archicad version
 * is reset after each test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Obvivel.DataAccessLayer;
using Obvivel.Gui;
using Obvivel.Gui.Models;
using Obvivel.Gui.Services;
using Obvivel.Gui.Utilities;
using OfficeOpenXml;
using Xunit;

namespace Obvivel.Tests.Gui
{
	public class ArchicadServiceTests : IDisposable
	{
		private readonly SettingsService _settings = new SettingsService();
		private readonly ArchicadService _service;
		private readonly WallService _walls;

		public ArchicadServiceTests()
		{
			GuiData.Init();
			_walls = new WallService(new Repository());
			_service = new ArchicadService(_settings, new ExcelService());
			// The wall name is family type name, " - ", model, which yields the name asserted
			// below.
			_settings.UpdateWallNameFields(GuiData.Name(GuiData.Field("RevitFamilyTypeName"), new CustomTypeNamePart { CustomField = " - " }, GuiData.Field("Model")));
			_settings.UpdateCeilingNameFields(GuiData.Name(GuiData.Field("Model"), new CustomTypeNamePart { CustomField = " [ceiling]" }));
		}

		public void Dispose()
		{
			// The version is a global, so it is reset to keep one test's value from reaching
			// another.
			Globals.ArchicadVersion = 0;
		}

		/// <summary>
		/// Looks up one wall by model; Single fails if the model is not found exactly once.
		/// </summary>
		private Wall Wall(string model) => _walls.GetWalls(new[] { model }).Single();

		[Fact]
		public void AWallIsDrawnAsACompositeOfItsLayers()
		{
			Globals.ArchicadVersion = 22;

			var json = JObject.Parse(_service.TransformWallToArchicadJson(Wall("OBV-IW-01"), false, 1, null));

			Assert.Equal("Obvivel Internal Wall 90 - OBV-IW-01", (string)json["name"]);
			Assert.Equal(1001, (int)json["index"]);
			Assert.Equal(0.09, (double)json["thickness"], 6);
			Assert.True((bool)json["isDrawing"]);
			Assert.False((bool)json["isCeilingType"]);
			var layers = json["layers"].ToList();
			Assert.Equal(new[] { 101, 104, 106, 101 }, layers.Select(l => (int)l["layerIndex"]));
			// Millimetre thicknesses become metres, for example 13 to 0.013 and 64 to 0.064.
			Assert.Equal(new[] { 0.013, 0.064, 0.001, 0.013 }, layers.Select(l => Math.Round((double)l["fillThickness"], 6)));
			Assert.Equal(new[] { "SkinIsFinish", "SkinIsCore", "SkinIsCore", "SkinIsFinish" }, layers.Select(l => (string)l["bits"]));
			Assert.Equal("Obvivel Glasswool Insulation", (string)layers[2]["name"]);
			Assert.Equal("OBV-IW-01", (string)json["elementProperties"]["Obvivel_Model"]);
		}

		[Fact]
		public void UnderADecimalCommaCultureTheDataStillReadsAsMillimetres()
		{
			var wall = Wall("OBV-IW-01");
			// A decimal point in the stored thickness; under a comma-decimal culture a
			// culture-bound parse would not read 64.5 as 64.5.
			wall.Boundaries["Boundaries"] = wall.Boundaries["Boundaries"].Replace("\"Thickness\": \"64\"", "\"Thickness\": \"64.5\"");
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var json = JObject.Parse(_service.TransformWallToArchicadJson(wall, false, 1, null));

				// 64.5 millimetres reads as 0.0645 metres despite the German culture.
				Assert.Equal(0.0645, Math.Round((double)json["layers"][1]["fillThickness"], 6));
			}
			finally
			{
				// Restored in finally so a failed assert does not leave the culture changed for
				// other tests.
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void AWallWithALayerMaterialOutsideTheLibraryIsRefusedWhole()
		{
			var wall = Wall("OBV-IW-01");
			wall.Boundaries["Boundaries"] = wall.Boundaries["Boundaries"].Replace("Obvivel Steel Stud 64mm", "Unknown Stud");

			// One unknown layer material makes the whole call throw instead of returning partial
			// JSON.
			Assert.Throws<InvalidOperationException>(() => _service.TransformWallToArchicadJson(wall, false, 1, null));
		}

		[Fact]
		public void ACeilingTakesTheCeilingNameAndTheIndexOfItsArchicadVersion()
		{
			Globals.ArchicadVersion = 23;
			var ceiling = Wall("OBV-CL-01");

			var json = JObject.Parse(_service.TransformWallToArchicadJson(ceiling, true, 2, null));
			// A non-null index argument replaces the stored index.
			var custom = JObject.Parse(_service.TransformWallToArchicadJson(ceiling, true, 2, "77"));

			Assert.Equal("OBV-CL-01 ceiling", (string)json["name"]);
			Assert.True((bool)json["isCeilingType"]);
			Assert.False((bool)json["isDrawing"]);
			Assert.Equal(int.Parse(ceiling.AC23_Index), (int)json["index"]);
			// Shows the two stored indexes differ, so the equality above proves the version 23
			// index was the one used.
			Assert.NotEqual(ceiling.AC_Index.Replace(",", ""), ceiling.AC23_Index);
			Assert.Equal(77, (int)custom["index"]);

			// A stored null index reads as no index.
			ceiling.Properties["AC23_Index"] = null;
			Assert.Equal(0, (int)JObject.Parse(_service.TransformWallToArchicadJson(ceiling, true, 2, null))["index"]);
		}

		[Fact]
		public void TheProductSheetHasOneColumnPerParameter()
		{
			var bytes = new ExcelService().GenerateExcelProductFile(Wall("OBV-IW-01"), false, "Wall_OBV-IW-01");

			using (var package = new ExcelPackage(new MemoryStream(bytes)))
			{
				var sheet = package.Workbook.Worksheets["Products"];
				// Maps each header in row 1 to the value under it in row 2.
				var headers = Enumerable.Range(1, sheet.Dimension.End.Column).ToDictionary(c => sheet.Cells[1, c].Text, c => sheet.Cells[2, c].Text);
				Assert.Equal("Wall_OBV-IW-01", headers["Building Material / Composite / Profile / Fill"]);
				Assert.Equal("OBV-IW-01", headers["Obvivel_Model"]);
				Assert.Equal("---", headers["Obvivel_Edge Profile"]);
			}
		}
	}
}
