/*
 * Loads wall and ceiling types and walls from the shipped database through the wall service. The
 * tests cover the marks and active filters of each type when both lists load at once through the
 * dispatcher, the order and boundary data of walls of given marks, and how a wall's marks decide
 * whether it counts as a wall or a ceiling.
 */
using System.Collections.Generic;
using System.Linq;
using Obvivel.DataAccessLayer;
using Obvivel.Gui.Models;
using Obvivel.Gui.Services;
using Obvivel.Gui.Utilities;
using Xunit;

namespace Obvivel.Tests.Gui
{
	public class WallServiceTests
	{
		private readonly WallService _service;

		public WallServiceTests()
		{
			GuiData.Init();
			_service = new WallService(new Repository());
		}

		[Fact]
		public void BothTypeListsLoadThroughTheDispatcherWithTheirMarksAndActiveFilters()
		{
			// As the main view model loads them: both at once, each opening the database file.
			IEnumerable<WallCeilingType> wallTypes = null, ceilingTypes = null;
			ServiceDispatcher.InvokeAsync(delegate { wallTypes = _service.GetWallTypes(); });
			ServiceDispatcher.InvokeAsync(delegate { ceilingTypes = _service.GetCeilingTypes(); }).Wait();

			var internalWall = wallTypes.Single(t => t.Name == "Internal Wall");
			var acousticTiles = ceilingTypes.Single(t => t.Name == "Acoustic Tiles");

			Assert.Equal(new[] { 1, 2 }, internalWall.Mark);
			Assert.True(internalWall.ActiveFilters["FRL"]);
			Assert.False(internalWall.ActiveFilters["NRC"]);
			Assert.Equal(new[] { 37, 38 }, acousticTiles.Mark);
			Assert.True(acousticTiles.ActiveFilters["NRC"]);
		}

		[Fact]
		public void WallsOfATypeComeSortedByPriorityWithTheirBoundaries()
		{
			// The marks are given as 2, 1, yet the walls come back in priority order.
			var walls = _service.GetWalls(new[] { 2, 1 }).ToList();

			Assert.Equal(new[] { "OBV-IW-01", "OBV-IW-02" }, walls.Select(w => w.Model));
			Assert.Contains("Plasterboard", walls[0].Boundaries["Boundaries"]);
			Assert.Equal("1101", walls[0].AC23_Index);
			// With nothing entered, the span and acoustic filters keep only such walls.
			Assert.All(walls, w => Assert.Equal(("1", "1"), (w.BlankOr2, w.NoAcoustic)));
		}

		[Fact]
		public void MarksOfWallTypesAreWallsAndOthersCeilings()
		{
			// Looked up by model name and keyed by model for the asserts below.
			var walls = _service.GetWalls(new[] { "OBV-EW-01", "OBV-CL-01", "OBV-AT-01" }).ToDictionary(w => w.Model);

			Assert.Equal(ElementType.Wall, _service.GetElementType(walls["OBV-EW-01"]));
			Assert.Equal(ElementType.Ceiling, _service.GetElementType(walls["OBV-CL-01"]));
			Assert.Equal(ElementType.Ceiling, _service.GetElementType(walls["OBV-AT-01"]));
			// A wall with no data counts as a wall.
			Assert.Equal(ElementType.Wall, _service.GetElementType(new Wall()));
		}
	}
}
