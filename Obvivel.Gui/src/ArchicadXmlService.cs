/*
 * Builds an ArchiCAD attribute XML file for one wall or ceiling and saves it, with a matching
 * Excel workbook, where the user picks. SaveXmlForWall names the element from the configured name
 * fields. It then calls GetLayersXml once to collect the fill, surface and building material
 * definitions its layers use into three dictionaries, serializes those, and calls GetLayersXml
 * again to get the skin XML itself. The generated sections are stitched between the five fixed
 * strings, and ShowSaveDialog writes the XML, the workbook and a copied materials folder.
 */
using Obvivel.Gui.Models;
using Obvivel.Gui.Services;
using Obvivel.Gui.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows;
using System.Xml;

namespace Obvivel.Gui
{
    /// <summary>
    /// Keeps no state between calls beyond the two injected services; each SaveXmlForWall call
    /// builds fresh dictionaries.
    /// </summary>
    public class ArchicadXmlService : IArchicadXmlService
    {
        private ISettingsService _settingsService;
        private IExcelService _excelService;

        /// <summary>
        /// The fixed parts must be emitted in letter order with the generated sections between
        /// them, since part A opens AttributeFile and RegisteredAttributes and part E closes them.
        /// </summary>
        private string _xmlStaticPartA =
            @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""no"" ?>
                                            <AttributeFile Mv=""1"" Sv=""2"">
                                            	<PlatformSign>22359</PlatformSign>
                                            	<RegisteredAttributes>
                                            		<NumberOfRegisteredAttributes>16</NumberOfRegisteredAttributes>
                                            		<Attributes Type=""Cities"">
                                                        <RefID>1128879154</RefID>
                                                    </Attributes>";

        private string _xmlStaticPartB =
            @"
<Attributes Type=""Dimension Standards"">
			<RefID>1398033970</RefID>
		</Attributes>";

        /// <summary>
        /// Defines line type index 10000, which every SkinFaceLine written by GetLayersXml refers
        /// to, so changing this index needs the same change there.
        /// </summary>
        private string _xmlStaticPartC =
            @"
		<Attributes Type=""Layers"">
			<RefID>1279351090</RefID>
		</Attributes>
		<Attributes Type=""Layer Combinations"">
			<RefID>1279479602</RefID>
		</Attributes>
		<Attributes Type=""Line Types"">
			<RefID>1279872562</RefID>
			<LineType Idx=""10000"" Name=""Continuous_USGB"">
				<OdbObj Mv=""2"" Sv=""0"">
					<OdbRef>
						<guid>AC13971B-DB63-4989-8F09-97328D6CE02A</guid>
					</OdbRef>
				</OdbObj>
				<Name>Continuous_USGB</Name>
				<Index>10000</Index>
				<Flags/>
				<ModiTime>0</ModiTime>
				<RegMemoTable MemoNumber=""0"" Mv=""1"" Sv=""0""/>
				<DefineScale>1</DefineScale>
				<LinePeriod>2.e+11</LinePeriod>
				<LineHeight>0</LineHeight>
				<LineType>SolidLine</LineType>
				<LineFlags>FixScale</LineFlags>
				<LineItemsData Mv=""1"" Sv=""0"">
					<LineItem>
						<ItemType>CenterLineItemType</ItemType>
						<CenterLineBegin>0</CenterLineBegin>
						<CenterLineLength>2.e+11</CenterLineLength>
					</LineItem>
				</LineItemsData>
			</LineType>
		</Attributes>";

        private string _xmlStaticPartD =
            @"
		<Attributes Type=""Pens"">
			<RefID>1347699276</RefID>
		</Attributes>
		<Attributes Type=""Zone Categories"">
			<RefID>1380795186</RefID>
		</Attributes>
		<Attributes Type=""Mark-Up Styles"">
			<RefID>1297306713</RefID>
		</Attributes>
		<Attributes Type=""Profiles"">
			<RefID>1347571526</RefID>
		</Attributes>
		<Attributes Type=""MEP Systems"">
			<RefID>1296388179</RefID>
		</Attributes>
		<Attributes Type=""Operation Profiles"">
			<RefID>1162104656</RefID>
		</Attributes>
		<Attributes Type=""Renovation Override Styles"">
			<RefID>1196381778</RefID>
		</Attributes>
            ";

        private string _xmlStaticPartE =
            @"
	</RegisteredAttributes>
</AttributeFile>
            ";


        public ArchicadXmlService(ISettingsService settingsService, IExcelService excelService)
        {
            _settingsService = settingsService;
            _excelService = excelService;
        }

        /// <summary>
        /// isCeiling switches the name fields, the Ceiling_ or Wall_ prefix and the composite flags
        /// written into the XML.
        /// </summary>
        public void SaveXmlForWall(Wall wall, bool isCeiling)
        {
            IDictionary<string, dynamic> buildingMaterialsDictionary = new Dictionary<string, dynamic>();
            IDictionary<string, dynamic> materialDictionary = new Dictionary<string, dynamic>();
            IDictionary<string, dynamic> fillDictionary = new Dictionary<string, dynamic>();

            var customNameFields = isCeiling ? _settingsService.GetCeilingNameFields() : _settingsService.GetWallNameFields();
            var stringName = wall.GenerateName(customNameFields);

            // When the name fields give nothing usable, the name falls back to family type name
            // plus model, so "Basic" and "W1" give "BasicW1".
            if(string.IsNullOrWhiteSpace(stringName))
            {
                stringName = $"{wall.RevitFamilyTypeName}{wall.Model}";
            }

            var wallName = isCeiling ? $"Ceiling_{stringName}" : $"Wall_{stringName}";
            var flags = isCeiling ? "CompositeSlab|CompositeRoof" : "CompositeWall";


            // This first pass is only for its side effect of filling the three dictionaries, and
            // its XML is discarded. The definitions must exist before the attribute sections below
            // are serialized; the second call inside fullXML supplies the skin XML that is
            // embedded.
            GetLayersXml(wall, buildingMaterialsDictionary, materialDictionary, fillDictionary);

            string fillAttributes = "";

            // Each dictionary holds one entry per key, so a fill, surface or building material
            // shared by several layers is written once; fills and surfaces are keyed by index,
            // building materials by name.
            foreach (var fillType in fillDictionary.Values)
            {
                fillAttributes += $@"
                   {ArchicadMaterialHelper.SerializeToXml(fillType, "Fill")}";
            }

            string materialAttributes = "";
            foreach (var material in materialDictionary.Values)
            {
                materialAttributes += $@"
                   {ArchicadMaterialHelper.SerializeToXml(material, "Material")}";
            }

            string buildingMaterialAttributes = "";
            foreach (var buildingMaterial in buildingMaterialsDictionary.Values)
            {
                buildingMaterialAttributes += $@"
                   {ArchicadMaterialHelper.SerializeToXml(buildingMaterial, "BuildingMaterial")}";
            }

            // Only digits and comma group separators are accepted, so "1,024" gives 1024, while a
            // sign, decimals or surrounding spaces throw.
            var acIndex = int.Parse(wall.AC_Index, NumberStyles.AllowThousands, CultureInfo.InvariantCulture);

            // The composite name is XML-escaped wherever it appears, and a new GUID is made on
            // each call, so two exports of the same wall get different ids. TotalThickness is the
            // wall width converted to metres.
            var fullXML =
                $@"{_xmlStaticPartA}
                                <Attributes Type=""Composite Structures"">
                                	<RefID>1129791794</RefID>
			                        <CompositeWall Idx=""{acIndex}"" Name=""{SecurityElement.Escape(wallName)}"">
			                        	<OdbObj Mv=""5"" Sv=""0"">
			                        		<OdbRef>
			                        			<guid>{Guid.NewGuid()}</guid>
			                        		</OdbRef>
			                        	</OdbObj>
			                        	<Name>{SecurityElement.Escape(wallName)}</Name>
			                        	<Index>{acIndex}</Index>
			                        	<Flags>{flags}</Flags>
			                        	<ModiTime>0</ModiTime>
			                        	<RegMemoTable MemoNumber=""0"" Mv=""1"" Sv=""0""/>
			                        	<TotalThickness>{ParseAndGetAsMeters(wall.Width).ToString(CultureInfo.InvariantCulture)}</TotalThickness>
                                        {GetLayersXml(wall, buildingMaterialsDictionary, materialDictionary, fillDictionary)}
                                    </CompositeWall>
		                        </Attributes>
                                {_xmlStaticPartB}
                                <Attributes Type=""Fill Types"">
			                        <RefID>1179208755</RefID>
                                    {fillAttributes}
		                        </Attributes>
                                {_xmlStaticPartC}
                                <Attributes Type=""Surfaces"">
		                        	<RefID>1296127026</RefID>
		                        	{materialAttributes}
		                        </Attributes>
                                {_xmlStaticPartD}
		                        <Attributes Type=""Building Materials"">
		                        	<RefID>1112359252</RefID>
                                    {buildingMaterialAttributes}
		                        </Attributes>
                                {_xmlStaticPartE}";


            // The workbook is generated before the dialog opens, so it is built even when the user
            // cancels.
            var excelFileBytes = _excelService.GenerateExcelProductFile(wall, isCeiling, wallName);

            ShowSaveDialog(wallName, fullXML, excelFileBytes);
        }

        private void ShowSaveDialog(string wallName, string xmlToSave, byte[] excelFileBytes)
        {
            var defaultFileName = $"{wallName}.xml";

            // With empty XML nothing is written and the user gets a message instead.
            if (!string.IsNullOrEmpty(xmlToSave))
            {
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "Xml (*.xml)|*.xml",
                    FileName = defaultFileName
                };

                var result = saveFileDialog.ShowDialog();
                // ShowDialog returns a nullable bool, so both cancelling and closing the dialog
                // skip saving.
                if (result == true)
                {
                    // The materials folder is copied into an AddPars folder beside the chosen
                    // file. The XML is then written, followed by the workbook under the same name
                    // with an xlsx extension, so Wall_X.xml also gives Wall_X.xlsx.
                    var targetFolder = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(saveFileDialog.FileName) + @"\AddPars"));
                    ArchicadMaterialHelper.CopyAll(new DirectoryInfo(DirectoryHelper.ArchicadMaterialsFolderPath), targetFolder);
                    File.WriteAllText(saveFileDialog.FileName, xmlToSave);
                    File.WriteAllBytes(Path.ChangeExtension(saveFileDialog.FileName, "xlsx"), excelFileBytes);
                }
            } else
            {
                MessageBox.Show("Sorry. There's been an issue saving the ArchiCAD XML and XLSX for this wall.");
            }
        }

        /// <summary>
        /// Converts millimetres to metres, so 150 becomes 0.15. Strings are parsed in the invariant
        /// culture, as the data holds them, and any type other than int, double or string fails
        /// the cast. Callers write the result in the invariant culture too.
        /// </summary>
        private double ParseAndGetAsMeters(object width)
        {
            double outputDouble;

            // A boxed int or double is unboxed directly; only strings are parsed.
            if (width is int)
            {
                outputDouble = (int)width;
            } else if (width is double)
            {
                outputDouble = (double)width;
            } else
            {
                outputDouble = double.Parse((string)width, CultureInfo.InvariantCulture); // Fail if string not handled
            }

            return outputDouble / 1000;
        }

        /// <summary>
        /// Returns the skin XML and adds each layer material not yet seen to the three
        /// dictionaries. Boundaries["Boundaries"] must hold JSON nested as boundary, then layer,
        /// then property name to value. Skins are written in the order the deserialized
        /// dictionaries enumerate them, across all boundaries.
        /// </summary>
        private string GetLayersXml(Wall wall, IDictionary<string, dynamic> buildingMaterialsDictionary, IDictionary<string, dynamic> materialDictionary, IDictionary<string, dynamic> fillDictionary)
        {
            var boundaries = JsonConvert.DeserializeObject<IDictionary<string, IDictionary<string, IDictionary<string, string>>>>(wall.Boundaries["Boundaries"]);
            var boundaryValues = boundaries.Values.ToList();

            var skinsXML = "";

            // These are archicad 'skins', or layers of materials that will make up this wall.
            for (int boundaryIndex = 0; boundaryIndex < boundaryValues.Count(); boundaryIndex++)
            {
                var layers = boundaryValues[boundaryIndex].Values.ToList();
                for (int layerIndex = 0; layerIndex < layers.Count(); layerIndex++)
                {
                    var skinInnerDict = layers[layerIndex];

                    // A missing Function leaves skinFunc null, which counts as core; only the two
                    // finish values mark a skin as a finish.
                    skinInnerDict.TryGetValue("Function", out var skinFunc);
                    var flagBits = skinFunc == "Finish 1 [4]" || skinFunc == "Finish 2 [5]" ? "SkinIsFinish" : "SkinIsCore";
                    // A missing Thickness gives a zero-thickness skin rather than an error. A
                    // present value is a string in millimetres, so "12.5" becomes 0.0125.
                    if(!skinInnerDict.TryGetValue("Thickness", out var thickness))
                    {
                        thickness = "0";
                    }
                   // Every layer must have a Material entry, or the indexer throws. The skin later
                   // looks up its building material by that value, which relies on the group's
                   // building material being stored under the same name.
                   if(!buildingMaterialsDictionary.ContainsKey(skinInnerDict["Material"]))
                    {
                        var materialGroup = ArchicadMaterialHelper.GetMaterialGroupByName(skinInnerDict["Material"]);

                        buildingMaterialsDictionary.Add(materialGroup.BuildingMaterial.Name, materialGroup.BuildingMaterial);
                        materialDictionary[materialGroup.Material.Index] = materialGroup.Material;
                        fillDictionary[materialGroup.Fill.Index] = materialGroup.Fill;
                    }

                    // Each skin is preceded by its own face line, and one more is appended after
                    // the loop, so n skins give n + 1 face lines.
                    var skinxml =
                        $@"
                        <SkinFaceLine>
                            <LineType>10000</LineType>
                            <Pen>1</Pen>
                        </SkinFaceLine>
                        <Skin>
                        	<BuildingMaterialIndex>{buildingMaterialsDictionary[skinInnerDict["Material"]].Index}</BuildingMaterialIndex>
                        	<EndFacePen>1</EndFacePen>
                        	<FlagBits>{flagBits}</FlagBits>
                        	<FillThickness>{ParseAndGetAsMeters(thickness).ToString(CultureInfo.InvariantCulture)}</FillThickness>
                        </Skin>";

                    skinsXML += skinxml;
                }
            }

            skinsXML +=
                        $@"
                        <SkinFaceLine>
                            <LineType>10000</LineType>
                            <Pen>1</Pen>
                        </SkinFaceLine>";
            return skinsXML;
        }
    }
}
