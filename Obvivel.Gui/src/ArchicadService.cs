/*
 * Turns a Wall into an Archicad composite: a JSON string for actions 1 and 2, or otherwise an
 * attribute XML file and an Excel product sheet saved through a dialog.
 * TransformWallToArchicadJson drives the work. GetLayers reads the wall's boundary JSON into
 * ArchicadLayer records and, as a side effect, fills the building material, surface and fill
 * dictionaries that the XML path later serializes. Thief positions trim layer thicknesses inside
 * GetLayers, and fire barrier positions then rename layers in the caller. The XML splices
 * generated sections between five static fragments held in fields, and ShowSaveDialog writes it
 * beside the Excel file and a copied AddPars folder.
 */
using Obvivel.Gui.Models;
using Obvivel.Gui.Services;
using Obvivel.Gui.Utilities;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Globalization;
using System.Windows;

namespace Obvivel.Gui
{
    /// <summary>
    /// Holds no per-wall state: each call to TransformWallToArchicadJson builds fresh dictionaries
    /// and layers, so only the two injected services are shared between calls.
    /// </summary>
    public class ArchicadService : IArchicadService
    {
        private ISettingsService _settingsService;
        private IExcelService _excelService;


        /// <summary>
        /// Fragments A to E wrap the generated sections in this order: A, composite structures, B,
        /// fill types, C, surfaces, D, building materials, E. The NumberOfRegisteredAttributes
        /// value of 16 equals the Attributes sections this produces: twelve from the fragments (one
        /// in A, one in B, three in C, seven in D) plus the four generated ones.
        /// </summary>
        private string _xmlStaticPartA = $@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""no"" ?>
                                            <AttributeFile Mv=""1"" Sv=""2"">
                                            	<PlatformSign>22359</PlatformSign>
                                            	<RegisteredAttributes>
                                            		<NumberOfRegisteredAttributes>16</NumberOfRegisteredAttributes>
                                            		<Attributes Type=""Cities"">
                                                        <RefID>1128879154</RefID>
                                                    </Attributes>";
        private string _xmlStaticPartB = $@"
<Attributes Type=""Dimension Standards"">
			<RefID>1398033970</RefID>
		</Attributes>";
        /// <summary>
        /// Defines line type index 10000, the Continuous_Obvivel type that each SkinFaceLine
        /// written by MaterialsXml and each layer's lineType refer to.
        /// </summary>
        private string _xmlStaticPartC = $@"
		<Attributes Type=""Layers"">
			<RefID>1279351090</RefID>
		</Attributes>
		<Attributes Type=""Layer Combinations"">
			<RefID>1279479602</RefID>
		</Attributes>
		<Attributes Type=""Line Types"">
			<RefID>1279872562</RefID>
			<LineType Idx=""10000"" Name=""Continuous_Obvivel"">
				<OdbObj Mv=""2"" Sv=""0"">
					<OdbRef>
						<guid>AC13971B-DB63-4989-8F09-97328D6CE02A</guid>
					</OdbRef>
				</OdbObj>
				<Name>Continuous_Obvivel</Name>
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
        private string _xmlStaticPartD = $@"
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

        /// <summary>
        /// Closes the RegisteredAttributes and AttributeFile elements opened in part A, so it must
        /// stay last in the assembled XML.
        /// </summary>
        private string _xmlStaticPartE = $@"
	</RegisteredAttributes>
</AttributeFile>
            ";

        public ArchicadService(ISettingsService settingsService, IExcelService excelService)
        {
            _settingsService = settingsService;
            _excelService = excelService;
        }

        /// <summary>
        /// Returns serialized ArchicadComposite JSON when performingAction is 1 or 2. For any other
        /// value it writes the XML and Excel files through a dialog and returns null. A non-null
        /// customIndexNumber overrides the version-specific index from the wall.
        /// </summary>
        public string TransformWallToArchicadJson(Wall wall, bool isCeiling, int performingAction, string customIndexNumber)
        {
            IDictionary<string, object> materials = new Dictionary<string, object>();
            IDictionary<string, object> buildingMaterials = new Dictionary<string, object>();
            IDictionary<string, object> fillTypes = new Dictionary<string, object>();
            // Ceilings and walls use separate name field lists from settings, so one Wall can
            // produce different names depending on isCeiling.
            var customTypeNames = isCeiling ? _settingsService.GetCeilingNameFields() : _settingsService.GetWallNameFields();
            
            var generatedName = wall.GenerateName(customTypeNames);
            // An empty or whitespace generated name falls back to the Revit family type name
            // followed by the model, e.g. "Partition" and "P1" give "PartitionP1".
            if (string.IsNullOrWhiteSpace(generatedName)) {
                generatedName = wall.RevitFamilyTypeName + wall.Model;
            }

            // The prefix only goes into the XML file and composite name; the JSON path uses
            // generatedName without it.
            var fileName = isCeiling ? "Ceiling_" + generatedName : "Wall_" + generatedName;
            // Ceilings are flagged for both slabs and roofs, walls only as composite walls; this
            // value goes into the XML Flags element.
            var structDisplay = isCeiling ? "CompositeSlab|CompositeRoof" : "CompositeWall";

            var finalJob = new ArchicadComposite();
            // Besides returning layers, this fills the three dictionaries that the XML path below
            // serializes, so it must run before those loops.
            var archicadLayers = GetLayers(wall,buildingMaterials,materials,fillTypes);

            //Add in additional fire rating for barriers and cavities. Firestop or Shaftliner
            if(wall.FS_Core != null) {
                // Firestop runs before Shaftliner, so a position named in both cores ends up with
                // the Shaftliner name.
                archicadLayers = swapFireBarrierMats(archicadLayers,wall.FS_Core,true);
            }

            if (wall.SL_Core != null) {
                archicadLayers = swapFireBarrierMats(archicadLayers, wall.SL_Core,false);
            }

            //Running an upload of the composite json for updated materials and compsites
            if (performingAction == 1 || performingAction == 2) {
                // The JSON thickness is TrueWidth in metres, e.g. 92 gives 0.092.
                finalJob.name = generatedName;
                finalJob.layers = archicadLayers;
                finalJob.thickness = ParseAndGetAsMeters(wall.TrueWidth);
                finalJob.isCeilingType = isCeiling;
                // Int32.Parse throws on a custom index that is not a plain integer, while the
                // wall's own index below falls back silently.
                if (customIndexNumber != null) {
                    finalJob.index = Int32.Parse(customIndexNumber);
                }
                else {
                    int tempIndex = 0;
                    // With a comma as group separator, "1,234" parses to 1234. A failed TryParse
                    // leaves tempIndex at 0, so an unreadable index becomes composite index 0
                    // instead of an error.
                    var culture = new NumberFormatInfo { NumberGroupSeparator = "," };
                    // Archicad 23, 24 and 25 read AC23_Index; every other version reads AC_Index.
                    if (Globals.ArchicadVersion == 23 || Globals.ArchicadVersion == 24 || Globals.ArchicadVersion == 25) {
                        int.TryParse(wall.AC23_Index, NumberStyles.AllowThousands, culture, out tempIndex);
                    }
                    else {
                        int.TryParse(wall.AC_Index, NumberStyles.AllowThousands, culture, out tempIndex);
                    }

                    finalJob.index = tempIndex;
                }
                // Action 1 marks the composite for drawing and action 2 sends it without drawing;
                // both send the same layers and properties.
                if (performingAction == 1)
                {
                    finalJob.isDrawing = true;
                }
                else
                {
                    finalJob.isDrawing = false;
                }
                // The element properties are only attached on the JSON path; the XML export leaves
                // them out.
                finalJob.elementProperties = setElementProperties(wall);
                return JsonConvert.SerializeObject(finalJob);
            }

            // Each distinct fill collected by GetLayers is serialized once, since the dictionary
            // is keyed by fill Index.
            string fillXmlChunk = "";
            foreach (dynamic fType in fillTypes.Values) {
                fillXmlChunk +=
                   string.Format(@"
                   {0}",
                    ArchicadMaterialHelper.SerializeToXml(fType,"Fill"));
            }


            var materialXmlChunk = "";
            var materialFillXmlChunk = "";

            // materialXmlChunk is replaced on each pass and only its modified form is appended, so
            // each surface goes through ModifyMaterialsXml exactly once.
            foreach (dynamic mat in materials.Values) {
                materialXmlChunk =  string.Format(@"

                   {0}",
                   ArchicadMaterialHelper.SerializeToXml(mat,"Material"));

                materialFillXmlChunk += ModifyMaterialsXml(materialXmlChunk);
            }

            // Building materials are keyed by name, so a material used by several layers appears
            // once in this section.
            var buildingMaterialsXmlChunk = "";
            foreach (dynamic bmat in buildingMaterials.Values) {
                buildingMaterialsXmlChunk +=
                   string.Format(@"
                   {0}",
                   ArchicadMaterialHelper.SerializeToXml(bmat,"BuildingMaterial"));
            }

            // Unlike the JSON path, Int32.Parse here throws on an index that cannot be parsed. As
            // there, the group separator is a comma.
            int customAcIndex = 0;
            if (customIndexNumber  != null)
            {
                customAcIndex = Int32.Parse(customIndexNumber);
            }
            else if (Globals.ArchicadVersion == 23 || Globals.ArchicadVersion == 24 || Globals.ArchicadVersion == 25) {
                customAcIndex = Int32.Parse(wall.AC23_Index, NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
            }
            else
            {
                customAcIndex = Int32.Parse(wall.AC_Index, NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
            }

            // A new GUID is generated on each export, so two exports of the same wall differ in
            // that element. Names go through SecurityElement.Escape so characters such as & or <
            // in the generated name keep the XML well formed, and the thickness uses the invariant
            // culture so the decimal point is always a dot.
            var xml = $@"{_xmlStaticPartA}
                                <Attributes Type=""Composite Structures"">
                                	<RefID>1129791794</RefID>
			                        <CompositeWall Idx=""{customAcIndex}"" Name=""{SecurityElement.Escape(fileName)}"">
			                        	<OdbObj Mv=""5"" Sv=""0"">
			                        		<OdbRef>
			                        			<guid>{Guid.NewGuid()}</guid>
			                        		</OdbRef>
			                        	</OdbObj>
			                        	<Name>{SecurityElement.Escape(fileName)}</Name>
			                        	<Index>{customAcIndex}</Index>
			                        	<Flags>{structDisplay}</Flags>
			                        	<ModiTime>0</ModiTime>
			                        	<RegMemoTable MemoNumber=""0"" Mv=""1"" Sv=""0""/>
			                        	<TotalThickness>{ParseAndGetAsMeters(wall.TrueWidth).ToString(CultureInfo.InvariantCulture)}</TotalThickness>
                                        {MaterialsXml(archicadLayers)}
                                    </CompositeWall>
		                        </Attributes>
                                {_xmlStaticPartB}
                                <Attributes Type=""Fill Types"">
			                        <RefID>1179208755</RefID>
                                    {fillXmlChunk}
		                        </Attributes>
                                {_xmlStaticPartC}
                                <Attributes Type=""Surfaces"">
		                        	<RefID>1296127026</RefID>
		                        	{materialFillXmlChunk}
		                        </Attributes>
                                {_xmlStaticPartD}
		                        <Attributes Type=""Building Materials"">
		                        	<RefID>1112359252</RefID>
                                    {buildingMaterialsXmlChunk}
		                        </Attributes>
                                {_xmlStaticPartE}";

            // The Excel sheet is built before the dialog opens, so it is produced even if the user
            // then cancels.
            var fileBytes = _excelService.GenerateExcelProductFile(wall,isCeiling,fileName);

            ShowSaveDialog(fileName, xml, fileBytes);
            
            // Callers get null on the XML path; the files, not the return value, are the result.
            return null;
        }

        /// <summary>
        /// Moves the last Name element of a serialized surface so that it directly follows each
        /// closing FillIndex tag. The XML is split on spaces and tokens are collected from the last
        /// one containing "&lt;Name" until the collected text holds "&lt;/Name&gt;" or "/&gt;".
        /// This lets names containing spaces survive: "&lt;Name&gt;Brick" and "Red&lt;/Name&gt;"
        /// rejoin as "&lt;Name&gt;Brick Red&lt;/Name&gt;". The input must hold a "&lt;Name" token,
        /// as FindLastIndex otherwise gives -1.
        /// </summary>
        private string ModifyMaterialsXml(string materialXml) {
            var tempXml = materialXml.Split(' ');
            var tempFill = "";
            var findEnd = false;
            var findIndex = Array.FindLastIndex(tempXml, (x => x.Contains("<Name")));

            while (findEnd == false) {
                tempFill += tempXml[findIndex] + " ";
                if (tempFill.Contains("</Name>")) {
                    findEnd = true;
                }
                else if (tempFill.Contains("/>")) {
                    findEnd = true;
                }

                // Blanking the moved tokens, rather than removing them, keeps array positions
                // stable; it leaves extra spaces after the join.
                tempXml[findIndex] = "";
                findIndex += 1;
            }

            // Every token containing "</FillIndex>" gets the name appended, so a surface with two
            // FillIndex elements receives two copies.
            for (int i = 0; i < tempXml.Length; i++) {
                if (tempXml[i].Contains("</FillIndex>")) {
                    tempXml[i] += tempFill.TrimEnd();
                }
            }

            return string.Join(" ", tempXml);

        }

        /// <summary>
        /// Writes one SkinFaceLine and one Skin per layer, then a closing SkinFaceLine, so n layers
        /// give n skins bounded by n+1 face lines. The invariant culture keeps fill thickness with
        /// a dot, e.g. 0.0125. Skins use layerIndex, so a name change made by swapFireBarrierMats
        /// does not alter this output.
        /// </summary>
        private string MaterialsXml(List<ArchicadLayer> archicadLayers) {
            //Adding static reference lines to ensure order color etc.
            var buildingMaterialsXmlChunk = "";

            foreach (var layer in archicadLayers) {
                var formattedMaterials = String.Format(CultureInfo.InvariantCulture, @"
                        <SkinFaceLine>
                            <LineType>10000</LineType>
                            <Pen>1</Pen>
                        </SkinFaceLine>
                        <Skin>
                        	<BuildingMaterialIndex>{0}</BuildingMaterialIndex>
                        	<EndFacePen>{1}</EndFacePen>
                        	<FlagBits>{2}</FlagBits>
                        	<FillThickness>{3}</FillThickness>
                        </Skin>", layer.layerIndex, layer.endFacePen, layer.bits, layer.fillThickness);
                    buildingMaterialsXmlChunk += formattedMaterials;
            }

            //Adding a final reference line for the last plasterboard
            buildingMaterialsXmlChunk += string.Format(@"
                        <SkinFaceLine>
                            <LineType>10000</LineType>
                            <Pen>1</Pen>
                        </SkinFaceLine>");

            return buildingMaterialsXmlChunk;
        }

        /// <summary>
        /// Copies wall fields one for one into the OBRITRO_ properties sent with the JSON
        /// composite; values are passed through unchanged, nulls included.
        /// </summary>
        private ArchicadElementProperties setElementProperties(Wall wall) {

            var archiProps = new ArchicadElementProperties() {
                OBRITRO_FRLBasis = wall.FRLBasis,
                OBRITRO_FireResistanceLevel = wall.FireRating_ANZRS,
                OBRITRO_AcousticRating = wall.Acoustic,
                OBRITRO_AcousticBasis = wall.AcousticBasis,
                OBRITRO_AcousticNotes = wall.AcousticNotes,
                OBRITRO_ASTME84Properties = wall.ASTM_E84_Properties,
                OBRITRO_ISO5660Parts1and2 = wall.ISO_5660_Parts_1_2,
                OBRITRO_EarlyFireReactionASNZA3837 = wall.EarlyFireReaction_ASNZS_3837,
                OBRITRO_MinTotalRValue = wall.MinTotalR_Value,
                OBRITRO_LRRating = wall.LR_Rating,
                OBRITRO_Model = wall.Model,
                OBRITRO_System = wall.Ref,
                OBRITRO_Brand = wall.Brand,
                OBRITRO_Description = wall.Description,
                OBRITRO_SystemType = wall.SystemType,
                OBRITRO_TileSize = wall.TileSize,
                OBRITRO_EdgeProfile = wall.EdgeProfile,
                OBRITRO_TilePattern = wall.TilePattern,
                OBRITRO_TileTexture = wall.TileTexture,
                OBRITRO_TileWeight = wall.TileWeight,
                OBRITRO_TilePrice = wall.TilePrice,
                OBRITRO_Manufacturer = wall.Manufacturer,
                OBRITRO_ManualReference = wall.TypeComments,
                OBRITRO_ImpactResistantLinings = wall.ImpactResistantLinings,
                OBRITRO_MoistureResistantLinings = wall.MoistureResistantLinings,
                OBRITRO_MouldResistantLinings = wall.MouldResistantLinings,
                OBRITRO_URL = wall.URL,
                OBRITRO_Contact = wall.ObvivelContact,
                OBRITRO_ModifiedIssue = wall.ModifiedIssue_ANZRS,
                OBRITRO_Function = wall.Function,
                OBRITRO_Discontinuous = wall.Discontinuous,
                OBRITRO_StudBMT = wall.StudBMT,
                OBRITRO_StructuralSpacing = wall.StructuralSpacing,
                OBRITRO_RoofType = wall.RoofType,
                OBRITRO_GridType = wall.GridType,
                OBRITRO_TrackWidth = wall.TrackWidth,
                OBRITRO_GECAGreentagCertification = wall.GECA_GREENTAG_Certification,
                OBRITRO_VOCEmissions = wall.VOC_Emissions,
                OBRITRO_AvgRecycledContent = wall.AvgRecycledContent,
                OBRITRO_MaxWallHeightNLB = wall.MaxWallHeight_NLB,
                OBRITRO_HeightLimitingFactor = wall.HeightLimitingFactor,
                OBRITRO_LoadBearingNotes = wall.LoadBearingNotes,
                OBRITRO_MaxSpan = wall.MaxSpan,
                OBRITRO_MaxSpanperMidspanPointLoad = wall.MaxSpan_MidspanPointLoad,
                OBRITRO_SystemNotes = wall.SystemNotes,
            };

            return archiProps;
        }

        /// <summary>
        /// Does nothing beyond the message when xmlToSave is null or empty, and writes nothing if
        /// the dialog is cancelled. On confirmation, the XML goes to the chosen path and the Excel
        /// bytes to the same path with an xlsx extension, e.g. Wall_X.xml and Wall_X.xlsx.
        /// </summary>
        private void ShowSaveDialog(string wallName, string xmlToSave, byte[] excelFileBytes)
        {

            string wallNameFull = wallName + ".xml";
            if(!String.IsNullOrEmpty(xmlToSave)) {
                var dlg = new SaveFileDialog
                {
                    Filter = "Xml (*.xml)|*.xml",
                    FileName = wallNameFull
                };

                var result = dlg.ShowDialog();

                if (result == true)
                {
                    //Check that directory for the selected save file exists, overwrite the contents
                    var folder = System.IO.Path.Combine(new string[] { (Path.GetDirectoryName(dlg.FileName) + "\\AddPars") });
                    DirectoryInfo destinationDirectoryInfo = new DirectoryInfo(folder);

                    ArchicadMaterialHelper.CopyAll(new DirectoryInfo(DirectoryHelper.ArchicadMaterialsFolderPath), destinationDirectoryInfo);

                    File.WriteAllText(dlg.FileName, xmlToSave);
                    File.WriteAllBytes(Path.ChangeExtension(dlg.FileName, "xlsx") ,excelFileBytes);
                }
            } else {
                System.Windows.MessageBox.Show("Sorry. There's been an issue saving the ArchiCAD XML and XLSX for this wall.");
            }
                
        }


        /// <summary>
        /// Converts millimetres to metres, e.g. 92 becomes 0.092. Accepts Int32, Double or a
        /// numeric string; a string is parsed with the invariant culture, as the data holds it, and
        /// any other type throws InvalidCastException.
        /// </summary>
        private double ParseAndGetAsMeters(object width)
        {
            double parsedWidth;
            if (width is Int32)
            {
                parsedWidth = (Int32)width;
            }
            else if (width is Double)
            {
                parsedWidth = (Double)width;
            }
            else
            {
                // Strings use the invariant culture, so "12.5" parses to 12.5 regardless of the
                // user's regional settings.
                parsedWidth = Double.Parse((string)width, CultureInfo.InvariantCulture);
            }
            return (parsedWidth / 1000);
        }

        private List<ArchicadLayer> GetLayers(Wall wall,IDictionary<string, object> buildingMaterialsDictionary,IDictionary<string, object> materialDictionary, IDictionary<string, object> fillDictionary)
        {
            // The boundary JSON nests three levels: boundary, then layer, then property name to
            // string value such as Function, Thickness and Material. Boundaries and their layers
            // are read in enumeration order to build one flat layer list.
            var json = JsonConvert.DeserializeObject<IDictionary<string, IDictionary<string, IDictionary<string, string>>>>(wall.Boundaries["Boundaries"]);
            var boundaries = json.Values.ToList();

            var archicadLayerList = new List<ArchicadLayer>();
            try
            {
                for (var i = 0; i < boundaries.Count(); i++)
                {
                    var layers = boundaries[i].Values.ToList();
                    for (var count = 0; count < layers.Count(); count++)
                    {
                        var archicadLayer = new ArchicadLayer();
                        var currentLayer = layers[count];


                        var isOutsideSkin = i == (boundaries.Count() - 1) && count == layers.Count() - 1;

                        currentLayer.TryGetValue("Function", out string function);
                        // Only the two finish functions mark a skin as finish; any other value, or
                        // a missing Function, makes it core.
                        var bits = (function == "Finish 1 [4]" || function == "Finish 2 [5]") ? "SkinIsFinish" : "SkinIsCore";
                        // A layer without Thickness gets "1", i.e. 1 mm, which becomes 0.001 m
                        // below.
                        if (!currentLayer.TryGetValue("Thickness", out string thickness)) { thickness = "1"; };

                        // Building materials are keyed by name and materials and fills by their
                        // Index, so a material, surface or fill shared by several layers is
                        // written only once. A lookup failure is swallowed here and then throws at
                        // the layerIndex line, which stops the whole composite below.
                        if (!buildingMaterialsDictionary.ContainsKey(currentLayer["Material"]))
                        {
                            try
                            {
                                var matGroup = ArchicadMaterialHelper.GetMaterialGroupByName(currentLayer["Material"]);
                                buildingMaterialsDictionary.Add(matGroup.BuildingMaterial.Name, matGroup.BuildingMaterial);
                                materialDictionary[matGroup.Material.Index] = matGroup.Material;
                                fillDictionary[matGroup.Fill.Index] = matGroup.Fill;
                            }
                            catch (Exception)
                            {
                            }
                        }

                        archicadLayer.bits = bits;
                        // The layer's skin index is its building material's Index, parsed as an
                        // integer through the dynamic object stored in the dictionary.
                        archicadLayer.layerIndex = Int32.Parse(((dynamic)buildingMaterialsDictionary[currentLayer["Material"]]).Index);
                        
                        archicadLayer.fillThickness = ParseAndGetAsMeters(thickness);
                        archicadLayer.name = currentLayer["Material"];
                        // 10000 matches the Continuous_Obvivel line type defined in
                        // _xmlStaticPartC.
                        archicadLayer.lineType =  10000;
                        archicadLayer.pen = 1;
                        archicadLayer.endFacePen = 1;
                        archicadLayerList.Add(archicadLayer);
                    }
                }
            }
            catch (Exception ex)
            {
                // No composite is drawn or saved with layers missing.
                throw new InvalidOperationException("Sorry. There's been an issue reading the layers of this wall.", ex);
            }

            // Thief trimming runs on the finished list, so its positions count across all
            // boundaries together.
            if (wall.Thief != null) {
                archicadLayerList = thiefColumnValueReassignment(archicadLayerList, wall.Thief);
            }

            return archicadLayerList;
        }

        /// <summary>
        /// wallThief holds one-based layer positions, either one number or two separated by a
        /// comma; each named layer loses 1 mm. For "1,4" the first and fourth layers drop, e.g.
        /// 0.013 to 0.012. Only the first two comma parts are read, and a position outside the list
        /// matches no layer.
        /// </summary>
        private List<ArchicadLayer> thiefColumnValueReassignment(List<ArchicadLayer> archicadLayers, string wallThief) {
            string[] thiefs = new string[2];
            if (wallThief.Contains(",")) {
                thiefs = wallThief.Split(',');

                //loop through the archicad layers and deduct 1mm from the lead and also the secondary layer if multiple
                for (int i = 0; i < archicadLayers.Count(); i++) {
                    if (((Convert.ToInt32(thiefs[0])) - 1 == i) || ((Convert.ToInt32(thiefs[1])) - 1 == i)) {
                        archicadLayers[i].fillThickness = archicadLayers[i].fillThickness - 0.001;
                    }
                }

            }
            else {
                thiefs[0] = wallThief;
                for (int i = 0; i < archicadLayers.Count(); i++) {
                    if (i == (Convert.ToInt32(thiefs[0]) - 1)) {
                        archicadLayers[i].fillThickness = archicadLayers[i].fillThickness - 0.001;
                    }
                }
            }

            return archicadLayers;

        }

        /// <summary>
        /// core uses the same one-based position format as the thief column: one number or two
        /// separated by a comma, with only the first two parts read. Matching layers get the
        /// Firestop name when isFS is true and the Shaftliner name otherwise. Only name changes;
        /// layerIndex and fillThickness stay as GetLayers set them.
        /// </summary>
        private List<ArchicadLayer> swapFireBarrierMats(List<ArchicadLayer> archicadLayers, string core, bool isFS) {
            string[] coreLayers = new string[2];
            if (core != null) {
                if (core.Contains(",")) {
                    coreLayers = core.Split(',');

                    //loop through the archicad layers and replace with fire stop or shaftliner layers.
                    string newArchicadLayer;
                    if (isFS) {
                        newArchicadLayer = "Plasterboard_Obvivel_Firestop®_CORE_16mm";
                    } else {
                        newArchicadLayer = "Plasterboard_Obvivel_Shaftliner™_MouldStop_CORE_25mm";
                    }
                    for (int i = 0; i < archicadLayers.Count(); i++) {
                        if (((Convert.ToInt32(coreLayers[0])) - 1 == i) || ((Convert.ToInt32(coreLayers[1])) - 1 == i)) {
                            archicadLayers[i].name = newArchicadLayer;
                        }
                    }

                }
                else {
                    for (int i = 0; i < archicadLayers.Count(); i++) {
                        if (i == (Convert.ToInt32(core) - 1)) {
                            if (isFS) {
                                archicadLayers[i].name = "Plasterboard_Obvivel_Firestop®_CORE_16mm";
                            } else {
                                archicadLayers[i].name = "Plasterboard_Obvivel_Shaftliner™_MouldStop_CORE_25mm";
                            }
                        }
                    }
                }
            }
            return archicadLayers;
        }
    }
}
