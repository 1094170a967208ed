/*
 * Builds Revit wall and ceiling types from element records read elsewhere: it resolves layer
 * materials, fills compound-structure layers and writes parameter values, binding shared
 * parameters when an element lacks them. Materials missing from the active document
 * (variables.doc) come from a master file at variables.TempRevitMaterialPath. That file is opened,
 * cut down to the wanted materials, saved and closed, then loaded into the project as a family
 * whose deletion leaves the materials behind. Parameter writing goes through
 * GetOrCreateElemSharedParam, which looks a parameter up by name or else binds it through the
 * shared parameter file, group and definition helpers, and SetParameterValue then converts the
 * string to the parameter's storage type. The class keeps no state of its own but reads and writes
 * shared static members of variables and Command.noMaterialList, which gathers names of materials
 * not found in the master file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Obvivel.Revit2023.Worker
{
    /// <summary>
    /// Static helpers only. Each method takes its document as an argument or reads variables.doc,
    /// so callers decide which document each step touches. The material import paths open their own
    /// transactions, directly or through RevitWorkManager.InTransaction. The parameter, binding and
    /// image helpers open none themselves.
    /// </summary>
    public class RevitWorkerElements
    {
        /// <summary>
        /// Returns the material named dbMaterialName from variables.doc, importing it from the
        /// master file when it is absent. The name match is exact and case-sensitive, as in
        /// GetMaterialByName. The result is null when the master file also lacks the name; by then
        /// AddMaterialToProject has recorded the name in Command.noMaterialList and closed the
        /// master document, and the temp files are still cleaned up.
        /// </summary>
        public static Material AddOrGetMaterialByName(string dbMaterialName)
        {
            Material material = GetMaterialByName(variables.doc, dbMaterialName);
            // A material already in the project is returned directly, so no temporary file is
            // created or opened.
            if (material != null)
            {
                return material;
            }

            //if collour not present in the model, attempt to import it
            try
            {
                // CreateTemporaryMasterMaterial is called before variables.TempRevitMaterialPath
                // is opened below. An IOException from it is reported as a write-permission
                // problem in variables.TempFolderPath and keeps the original as the inner
                // exception. Other exception types pass through unchanged.
                RevitBaseWorker revitWorker = new RevitBaseWorker();
                revitWorker.CreateTemporaryMasterMaterial();
            }
            catch (IOException e)
            {
                throw new IOException("Problem with user write Permissions in folder " + variables.TempFolderPath + ".\\n" + e.Message, e);
            }
            // The opened document is handed to AddMaterialToProject, and
            // CreateIndividualMaterialFamily closes it both when the material is missing and after
            // the trim, so no close is needed here.
            Document masterFamilyDocument = variables.uiapp.Application.OpenDocumentFile(variables.TempRevitMaterialPath);
            // The same name is passed as source and target, so the renamed material keeps its name
            // and the final lookup by materialName finds it.
            Material returnMaterial = AddMaterialToProject(masterFamilyDocument, dbMaterialName, dbMaterialName);
            // Cleanup runs only after the load, because LoadFamily reads the file at
            // variables.TempRevitMaterialPath.
            new RevitBaseWorker().CleanupTempFiles();
            return returnMaterial;
        }

        /// <summary>
        /// Deletes every PropertySetElement and AppearanceAssetElement in doc that no remaining
        /// material references, except a fixed list of appearance asset ids that are always kept.
        /// It must run with no transaction open on doc, because DeleteAllOfType starts its own.
        /// AddMaterialsToProject calls it right after committing the material deletion, so the
        /// assets of the removed materials are no longer protected.
        /// </summary>
        public static void PurgeMaterialAssetsNotInUse(Document doc)
        {
            List<int> appearanceAssetIds = new List<int>();
            List<int> materialAssetIds = new List<int>();

            // Structural and thermal assets are both PropertySetElements, so they share one
            // exclusion list. A material without such an asset adds the invalid id's integer
            // value, which matches no element and so protects nothing.
            foreach (Material material in GetMaterialList(doc))
            {
                appearanceAssetIds.Add(material.AppearanceAssetId.IntegerValue);
                materialAssetIds.Add(material.StructuralAssetId.IntegerValue);
                materialAssetIds.Add(material.ThermalAssetId.IntegerValue);
            }

            // Add in default Assest that we dont want to remove
            appearanceAssetIds.AddRange(new List<int> { 2059, 2060, 2191, 2192, 2193, 2194, 2195, 2196 });

            // Each call runs its own transaction, so the two kinds of asset are deleted and
            // committed separately, property sets first.
            DeleteAllOfType(doc, materialAssetIds, typeof(PropertySetElement));
            DeleteAllOfType(doc, appearanceAssetIds, typeof(AppearanceAssetElement));
        }

        /// <summary>
        /// Deletes every non-type element of the given class whose integer id is not in
        /// exclusionList, in one transaction named "Delete Assets". For example, with elements 5, 7
        /// and 9 and exclusionList {5, 9}, only 7 is deleted. Starting a Transaction fails while
        /// another is open on doc, so callers must not wrap this call in one.
        /// </summary>
        public static void DeleteAllOfType(Document doc, List<int> exclusionList, Type type)
        {
            IList<Element> listedAssets = new FilteredElementCollector(doc)
            .WhereElementIsNotElementType()
            .OfClass(type).ToElements();

            List<ElementId> propsetsToRemove = new List<ElementId>();
            foreach (Element element in listedAssets)
            {
                // Ids are compared as integers because the exclusion lists were built from
                // IntegerValue. List.Contains scans linearly, so the cost grows with elements
                // times exclusions.
                if (!exclusionList.Contains(element.Id.IntegerValue))
                {
                    propsetsToRemove.Add(element.Id);
                }
            }


            using (Transaction trans = new Transaction(doc, "Delete Assets"))
            {
                try
                {
                    trans.Start();

                    doc.Delete(propsetsToRemove);

                } //END try
                finally
                {
                    trans.Commit();

                } //END finally
            }

        }

        /// <summary>
        /// Returns the first material whose Name equals dbMaterialName exactly (ordinal,
        /// case-sensitive), or null when none matches. The material list is rebuilt on every call,
        /// so each lookup queries the document again.
        /// </summary>
        public static Material GetMaterialByName(Document _doc, string dbMaterialName)
        {
            List<Material> materials = GetMaterialList(_doc).ToList();
            return materials.Find(m => m.Name == dbMaterialName);
        }

        /// <summary>
        /// Collects the Material elements of _doc as instances, not types, in the Materials
        /// category. ToElements runs the query at call time, so the sequence reflects the document
        /// as it was then, not later additions.
        /// </summary>
        public static IEnumerable<Material> GetMaterialList(Document _doc)
        {
            return new FilteredElementCollector(_doc).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Materials).OfClass(typeof(Material)).ToElements().Cast<Material>();
        }

        /// <summary>
        /// Cuts the master document down to one material, loads the saved file into variables.doc
        /// as a family and deletes the family again, then looks the material up in variables.doc.
        /// It returns null without loading anything when the material is missing from the master
        /// file or the cutting step throws.
        /// </summary>
        private static Material AddMaterialToProject(Document masterFamilyDocument, string materialName, string revitMaterialName)
        {
            if (!CreateIndividualMaterialFamily(masterFamilyDocument, materialName, revitMaterialName))
            {
                return null;
            }

            Family materialFamily = null;
            // LoadFamily fills materialFamily through the out parameter, and the second
            // transaction needs its Id, so the two calls must run in this order.
            RevitWorkManager.InTransaction(variables.doc, "Creating Material", doc =>
                doc.LoadFamily(variables.TempRevitMaterialPath, out materialFamily));
            RevitWorkManager.InTransaction(variables.doc, "Creating Material", doc => doc.Delete(materialFamily.Id));

            //new Element material
            return GetMaterialByName(variables.doc, materialName);
        }
        /// <summary>
        /// Reduces the master material family to the one colour used for this operation. The colour will be renamed to the revitMaterialName
        /// </summary>
        /// <param name="masterFamilyDocument"></param>
        /// <param name="materialName"></param>
        /// <param name="revitMaterialName"></param>
        /// <returns></returns>
        private static bool CreateIndividualMaterialFamily(Document masterFamilyDocument, string materialName, string revitMaterialName)
        {
            // A name missing from the master file is recorded once in Command.noMaterialList, and
            // the master document is closed before false is returned so the caller never has to
            // close it.
            Material matchingMaterial = GetMaterialByName(masterFamilyDocument, materialName);
            if (matchingMaterial == null)
            {
                if (!Command.noMaterialList.Contains(materialName))
                {
                    Command.noMaterialList.Add(materialName);
                }
                masterFamilyDocument.Close();
                return false;
            }
            // Every other material's id is collected before the transaction. matchingMaterial's
            // own id stays out of the list, since deleting it would lose the material being kept.
            IEnumerable<Material> sourceElements = GetMaterialList(masterFamilyDocument);
            List<ElementId> materialIdsToDelete = sourceElements.Where(m => m.Name != materialName).Select(m =>
            m.Id).ToList();

            // The FamilyManager is disposed when this block ends, after the finally clause has
            // already closed the document.
            using (var fm = masterFamilyDocument.FamilyManager)
            {
                try
                {
                    // Rename and deletion share one InTransaction call, so they are committed
                    // together.
                    RevitWorkManager.InTransaction(masterFamilyDocument, "Delete Other Materials", doc =>
                    {
                        var searchMat = doc.GetElement(matchingMaterial.Id); //Added a quick null check here.
                        if (searchMat is Material mat) { mat.Name = revitMaterialName; }
                        doc.Delete(materialIdsToDelete);
                    });
                    // Save comes before Close so the file at TempRevitMaterialPath holds only the
                    // renamed material when AddMaterialToProject loads it.
                    masterFamilyDocument.Save();
                }
                catch (Exception e)
                {
                    // The material is listed as missing, as when it is not found.
                    if (!Command.noMaterialList.Contains(materialName))
                    {
                        Command.noMaterialList.Add(materialName);
                    }
                    // Returning false here still runs the finally clause, so the document is
                    // closed on this path as well.
                    return false;
                }
                finally
                {
                    masterFamilyDocument.Close();
                }
            }
            // true means the saved master file has only the matching, renamed material left among
            // its materials and is ready for LoadFamily.
            return true;
        }

        /// <summary>
        /// Sets every parameter of ele that has a value to an empty string through SetValueString.
        /// Parameters without a value are skipped. Any exception is rethrown unchanged, which stops
        /// the loop and leaves the parameters visited so far already blanked.
        /// </summary>
        public static void BlankAllParameterValues(Element ele)
        {
            foreach (Parameter par in ele.Parameters)
            {
                if (par.HasValue)
                {
                    try
                    {
                        par.SetValueString("");
                    }
                    catch (Exception e)
                    {
                        throw;
                    }

                }

            }
        }

        /// <summary>
        /// Writes values from revitElement.ParameterList to ele. Built-in parameters are looked up
        /// by display name; shared parameters are bound as type parameters to both the Ceilings and
        /// Walls categories when ele lacks them. Each TryGetValue overwrites strValue, setting it
        /// to null when the key is absent; null then fails the numeric parses and is passed on as
        /// is to string parameters. A parameter that cannot be found or bound comes back null, and
        /// SetParameterValue skips it through its catch.
        /// </summary>
        public static void AddParameters(Document doc, Element ele, ReadDB.Program.RevitElement revitElement)
        {
            // One category set serves every shared parameter bound here, so each binding covers
            // both ceilings and walls whatever ele is.
            CategorySet catSet = doc.Application.Create.NewCategorySet();
            catSet.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Ceilings));
            catSet.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls));

            string strValue = "";

            // Keys in ParameterList have no spaces (for example "TypeComments"), while the
            // built-in parameters use display names ("Type Comments"). GetElemParam ignores case
            // but not spaces, so each pair is spelled out separately.
            revitElement.ParameterList.TryGetValue("Model", out strValue);
            SetParameterValue(GetElemParam(ele, "Model"), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("Manufacturer", out strValue);
            SetParameterValue(GetElemParam(ele, "Manufacturer"), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("TypeComments", out strValue);
            SetParameterValue(GetElemParam(ele, "Type Comments"), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("Description", out strValue);
            SetParameterValue(GetElemParam(ele, "Description"), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("AssemblyCode", out strValue);
            SetParameterValue(GetElemParam(ele, "Assembly Code"), ele, strValue);


            strValue = "";
            revitElement.ParameterList.TryGetValue("URL", out strValue);
            SetParameterValue(GetElemParam(ele, "URL"), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("TypeImage", out strValue);
            // Without a file name (key absent or empty) the Type Image is left as it was.
            if (!string.IsNullOrEmpty(strValue))
            {
                // The file name is joined to variables.ImagePath. If strValue is already a rooted
                // path, Path.Combine returns it unchanged. GetOrAddImage reuses an ImageType whose
                // Path equals the combined string.
                ImageType imageType = GetOrAddImage(doc, Path.Combine(variables.ImagePath, strValue));
                GetElemParam(ele, "Type Image").Set(imageType.Id);
            }

            strValue = "";
            revitElement.ParameterList.TryGetValue("System", out strValue);
            // Every shared parameter here is visible and bound as a type parameter
            // (instanceBinding false). GetParameterGroup chooses the group each one is listed
            // under.
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "System", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("SystemType", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "SystemType", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("Brand", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "Brand", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("StudBMT", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "StudBMT", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("StructuralSpacing", out strValue);
            // StructuralSpacing uses the Number spec, so its parameter stores a double and
            // SetParameterValue parses the text. For example "600" becomes 600.0, while
            // non-numeric text leaves the value unchanged.
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "StructuralSpacing", "Obvivel", SpecTypeId.Number, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("LoadBearingNotes", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "LoadBearingNotes", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("FireRating_ANZRS", out strValue);
            // The ANZRS ratings are stored under the shared parameter group "ANZRS" rather than
            // "Obvivel".
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "FireRating_ANZRS", "ANZRS", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("FRLBasis", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "FRLBasis", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("AcousticRating_ANZRS", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "AcousticRating_ANZRS", "ANZRS", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("AcousticBasis", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "AcousticBasis", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("AcousticNotes", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "AcousticNotes", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("MouldResistantLinings", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "MouldResistantLinings", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("MinTotalR_Value", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "MinTotalR_Value", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("SystemNotes", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "SystemNotes", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("GECA_GREENTAG_Certification", out strValue);
            // The Url spec is stored as a string, so the text is written exactly as given.
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "GECA_GREENTAG_Certification", "Obvivel", SpecTypeId.String.Url, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("ObvivelContact", out strValue);
            // The value is read from key "ObvivelContact" but written to the parameter
            // "CompanyContact".
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "CompanyContact", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("ModifiedIssue_ANZRS", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "ModifiedIssue_ANZRS", "ANZRS", SpecTypeId.String.Text, true, false), ele, strValue);

        }

        /// <summary>
        /// Reuses an ImageType whose stored Path equals imagePath exactly, or else imports the file
        /// as a new ImageType. ImageTypeOptions is built before the lookup but is used only for
        /// creation. ImageType.Create changes doc, so it needs a transaction open on doc, which
        /// this method does not start.
        /// </summary>
        private static ImageType GetOrAddImage(Document doc, string imagePath)
        {
            ImageType imageType;

            ImageTypeOptions imageOptions = new ImageTypeOptions(imagePath, false, ImageTypeSource.Import);
            imageType = GetImageTypeByName(doc, imagePath);
            if (imageType != null)
            {
                return imageType;
            }

            imageType = ImageType.Create(doc, imageOptions);
            return imageType;
        }

        /// <summary>
        /// Finds the first raster-image ImageType whose Path equals imagePath under a
        /// case-sensitive comparison, or null when none matches. The same file spelled differently
        /// therefore leads to a second ImageType.
        /// </summary>
        private static ImageType GetImageTypeByName(Document doc, string imagePath)
        {
            return new FilteredElementCollector(doc).WhereElementIsElementType().OfCategory(BuiltInCategory.OST_RasterImages).OfClass(typeof(ImageType)).ToElements().ToList().Find(m => m is ImageType && (m as ImageType).Path == imagePath)
                as ImageType;
        }

        /// <summary>
        /// Writes the wall-only values: first the built-in Function parameter, then shared
        /// parameters bound as type parameters to the Walls category alone.
        /// </summary>
        public static void AddParametersWalls(Document doc, Element ele, ReadDB.Program.RevitElement revitElement)
        {
            CategorySet catSet = doc.Application.Create.NewCategorySet();
            catSet.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls));

            string strValue = "";
            revitElement.ParameterList.TryGetValue("Function", out strValue);
            Parameter par = GetElemParam(ele, "Function");
            if (par != null)
            {
                // An absent or unknown Function value maps to 0, the same as "Interior" (see
                // ParameterFunctionConvertToInt).
                par.Set(ParameterFunctionConvertToInt(strValue));
            }

            // TryGetValue overwrites strValue whether or not the key exists, so this read needs no
            // reset beforehand.
            revitElement.ParameterList.TryGetValue("Discontinuous", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "Discontinuous", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("TrackWidth", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "TrackWidth", "Obvivel", SpecTypeId.Number, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("MaxWallHeight_NLB", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "MaxWallHeight_NLB", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("HeightLimitingFactor", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "HeightLimitingFactor", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("ImpactResistantLinings", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "ImpactResistantLinings", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("MoistureResistantLinings", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "MoistureResistantLinings", "Obvivel", SpecTypeId.String.Text, true, false), ele, strValue);
        }

        /// <summary>
        /// Maps the text label to the integer written to the Function parameter: "Interior" gives
        /// 0, "Exterior" gives 1 and "Core-Shaft" gives 5. Matching is exact and case-sensitive,
        /// and any other value, null included, gives 0.
        /// </summary>
        private static int ParameterFunctionConvertToInt(string value)
        {
            switch (value)
            {
                case "Interior":
                    return 0;
                case "Exterior":
                    return 1;
                case "Core-Shaft":
                    return 5;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Writes the ceiling-only shared parameters to newCeilingType, each bound as a type
        /// parameter to the Ceilings category alone. Each key is read under the same name as the
        /// parameter it fills.
        /// </summary>
        public static void AddParametersCeiling(Document doc, CeilingType newCeilingType, ReadDB.Program.RevitElement revitElement)
        {
            CategorySet catSet = doc.Application.Create.NewCategorySet();
            catSet.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Ceilings));

            string strValue = "";
            revitElement.ParameterList.TryGetValue("RoofType", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "RoofType", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("TileSize", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "TileSize", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("GridType", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "GridType", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("EdgeProfile", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "EdgeProfile", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("TilePattern", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "TilePattern", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("TileTexture", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "TileTexture", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("MaxSpan", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "MaxSpan", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("MaxSpan_MidspanPointLoad", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "MaxSpan_MidspanPointLoad", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("ASTM_E84_Properties", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "ASTM_E84_Properties", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("ISO_5660_Parts_1_2", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "ISO_5660_Parts_1_2", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("EarlyFireReaction_ASNZS_3837", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "EarlyFireReaction_ASNZS_3837", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("LR_Rating", out strValue);
            // The Currency spec stores a double, so LR_Rating is written only when its text parses
            // as a number.
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "LR_Rating", "Obvivel", SpecTypeId.Currency, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("VOC_Emissions", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "VOC_Emissions", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("VOC_Emissions", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "VOC_Emissions", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("TileWeight", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "TileWeight", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("AvgRecycledContent", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "AvgRecycledContent", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

            strValue = "";
            revitElement.ParameterList.TryGetValue("TilePrice", out strValue);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "TilePrice", "Obvivel", SpecTypeId.String.Text, true, false), newCeilingType, strValue);

        }

        public static void AddParametersMaterial(Material mat)
        {
        }

        /// <summary>
        /// Returns the first CeilingType that has a compound structure and whose Category equals
        /// the document's Ceilings category. If none qualifies, the loop variable still holds the
        /// last type examined, so that type is returned; the result is null only when there are no
        /// ceiling types at all.
        /// </summary>
        public static CeilingType GetBasicCeilingTypeToDuplicate(Document doc)
        {
            CeilingType ceilingType = null;

            // I can find the basic type by getting a type that has a structure and it's related to ceilings
            foreach (var item in new FilteredElementCollector(doc)
                .WhereElementIsElementType()
                .OfCategory(BuiltInCategory.OST_Ceilings)
                .OfClass(typeof(CeilingType))
                .ToElements().ToList())
            {
                ceilingType = item as CeilingType;
                if (ceilingType != null && ceilingType.GetCompoundStructure() != null && ceilingType.Category == doc.Settings.Categories.get_Item(BuiltInCategory.OST_Ceilings))
                {
                    return ceilingType;
                }
            }
            return ceilingType;
        }

        /// <summary>
        /// Returns the first ceiling CeilingType whose name matches revitFamilyTypeName exactly and
        /// case-sensitively, or null when none does.
        /// </summary>
        public static CeilingType GetCeilingByName(Document _doc, string revitFamilyTypeName)
        {
            var eleColl = new FilteredElementCollector(_doc).WhereElementIsElementType().OfCategory(BuiltInCategory.OST_Ceilings).OfClass(typeof(CeilingType)).ToElements().ToList();
            return eleColl.Find(m => m is CeilingType && (m as CeilingType).Name == revitFamilyTypeName) as CeilingType;
        }

        /// <summary>
        /// Returns the first WallType whose name matches wallTypeName exactly and case-sensitively,
        /// or null when none does.
        /// </summary>
        public static WallType GetWallByName(Document _doc, string wallTypeName)
        {
            var eleColl = new FilteredElementCollector(_doc).WhereElementIsElementType().OfCategory(BuiltInCategory.OST_Walls).OfClass(typeof(WallType)).ToElements().ToList();
            return eleColl.Find(m => m is WallType && (m as WallType).Name == wallTypeName) as WallType;
        }

        /// <summary>
        /// Returns every WallType of kind Basic and leaves out all other kinds. The scan runs only
        /// when there are at least two wall types, so with one wall type or none the list is empty.
        /// </summary>
        public static List<WallType> GetBasicWallTypeToDuplicate(Document doc)
        {
            var wallTypes = new FilteredElementCollector(doc)
                .WhereElementIsElementType()
                .OfCategory(BuiltInCategory.OST_Walls)
                .OfClass(typeof(WallType))
                .ToElements();

                WallType wallTypeToBeUsed = null;
                List<WallType> basicWallTypeList = new List<WallType>();

                if (wallTypes.Count > 1)
                {
                    foreach (var item in wallTypes)
                    {
                        wallTypeToBeUsed = item as WallType;
                        if (wallTypeToBeUsed != null && wallTypeToBeUsed.Kind == WallKind.Basic)
                        {
                            basicWallTypeList.Add(wallTypeToBeUsed);
                        }
                    }

                }

                return basicWallTypeList;
        }

        /// <summary>
        /// Builds the ceiling's layer list from revitElement.LayerList in order, resolving or
        /// importing each layer's material, and writes it into newCeilingType's compound structure,
        /// which is returned rather than applied to the type. Shell counts are set only when they
        /// leave at least one core layer. With 4 layers, 1 exterior and 1 interior, 1 + 1 &lt; 4 so
        /// both counts are set; with 2 layers marked 1 and 1, 2 is not below 2, so both become 0.
        /// </summary>
        public static CompoundStructure CreateCeilingLayers(Document doc, ReadDB.Program.RevitElement revitElement, CeilingType newCeilingType)
        {
            IList<CompoundStructureLayer> cpstLayerArr = new List<CompoundStructureLayer>();
            int interior_layers = 0;
            int exterior_layers = 0;

            foreach (ReadDB.Program.RevitElementLayer revitLayer in revitElement.LayerList)
            {
                CompoundStructureLayer newCeilingLayer = CreateNewElementLayer(revitLayer, ref exterior_layers, ref interior_layers);

                cpstLayerArr.Add(newCeilingLayer);
            }
            // GetCompoundStructure returns a copy, so SetLayers changes only cps until it is
            // applied to a type.
            CompoundStructure cps = newCeilingType.GetCompoundStructure();
            // An exception from CreateNewElementLayer ends the method before this point, so the
            // structure is never given a partial layer list.
            cps.SetLayers(cpstLayerArr);
            if (exterior_layers + interior_layers < cpstLayerArr.Count())
            {
                cps.SetNumberOfShellLayers(ShellLayerType.Exterior, exterior_layers);
                cps.SetNumberOfShellLayers(ShellLayerType.Interior, interior_layers);
            }
            else
            {
                cps.SetNumberOfShellLayers(ShellLayerType.Exterior, 0);
                cps.SetNumberOfShellLayers(ShellLayerType.Interior, 0);
            }

            return cps;
        }

        /// <summary>
        /// Does the same as CreateCeilingLayers for a WallType: layers in LayerList order, material
        /// import per layer, and shell counts applied only when they leave a core layer. For
        /// example, 3 layers with 2 exterior and 0 interior give 2 &lt; 3, so the exterior shell is
        /// 2 and the interior shell 0.
        /// </summary>
        public static CompoundStructure CreateWallLayers(Document doc, ReadDB.Program.RevitElement revitElement, WallType newWallType)
        {
            IList<CompoundStructureLayer> cpstLayerArr = new List<CompoundStructureLayer>();
            int interior_layers = 0;
            int exterior_layers = 0;

            foreach (ReadDB.Program.RevitElementLayer revitLayer in revitElement.LayerList)
            {
                CompoundStructureLayer newWallLayer = CreateNewElementLayer(revitLayer, ref exterior_layers, ref interior_layers);

                cpstLayerArr.Add(newWallLayer);
            }
            CompoundStructure cps = newWallType.GetCompoundStructure();
            cps.SetLayers(cpstLayerArr);
            if (exterior_layers + interior_layers < cpstLayerArr.Count())
            {
                cps.SetNumberOfShellLayers(ShellLayerType.Exterior, exterior_layers);
                cps.SetNumberOfShellLayers(ShellLayerType.Interior, interior_layers);
            }
            else
            {
                cps.SetNumberOfShellLayers(ShellLayerType.Exterior, 0);
                cps.SetNumberOfShellLayers(ShellLayerType.Interior, 0);
            }

            return cps;
        }

        /// <summary>
        /// Turns one record into a CompoundStructureLayer and increments the caller's exterior or
        /// interior counter when the record marks a boundary layer. It throws MissingFieldException
        /// naming the layer number when the function label is unknown or empty, or when no material
        /// name is given; the function is checked first. The material lookup may import from the
        /// master file, so this call can open and close temporary documents.
        /// </summary>
        private static CompoundStructureLayer CreateNewElementLayer(ReadDB.Program.RevitElementLayer RevitLayer, ref int layersExterior, ref int layersInterior)
        {
            CompoundStructureLayer newLayer = new CompoundStructureLayer();

            // Trim removes surrounding spaces before the exact match in GetFunctionFromString. A
            // null Function stays null and falls to None through the switch default.
            newLayer.Function = GetFunctionFromString(RevitLayer.Function?.Trim());
            // Check if parsing of function did work well
            if (newLayer.Function == MaterialFunctionAssignment.None)
            {
                throw new MissingFieldException(
                    string.Format("Layer number {0} has an incorrect or empty function.", RevitLayer.LayerNumber));
            }

            if (RevitLayer.Material == null)
            {
                throw new MissingFieldException(
                    string.Format("Layer number {0} does not have an associated material.", RevitLayer.LayerNumber));
            }

            // Assign material (revitMaterial)
            Material material = AddOrGetMaterialByName(RevitLayer.Material);
            // A material that is also missing from the master file gives null. The layer then
            // keeps its default MaterialId, and the name has been listed in
            // Command.noMaterialList.
            if (material != null)
            {
                newLayer.MaterialId = material.Id;
            }

            // Assign thickness
            if (!RevitLayer.IsLayerMembraneLayer)
            {
                // Membrane layers keep the default width. Thickness is taken as millimetres and
                // converted to feet, Revit's internal length unit: 12.5 becomes 12.5 × 0.0032808 ≈
                // 0.04101 ft.
                newLayer.Width = ConvertToFeet(RevitLayer.Thickness);
            }
            // Assign wall bourndary
            if (RevitLayer.WallBoundaryLayer == ReadDB.Program.RevitData.WallBoundaryLayer.Exterior)
            {
                layersExterior++;
            }
            // The two checks test one field against different values, so each layer increments at
            // most one counter.
            if (RevitLayer.WallBoundaryLayer == ReadDB.Program.RevitData.WallBoundaryLayer.Interior)
            {
                layersInterior++;
            }
            return newLayer;
        }

        /// <summary>
        /// Maps exact, case-sensitive layer labels to MaterialFunctionAssignment values. Two
        /// spellings lead to Structure ("Structural [1]", "Structure [1]") and two to Substrate
        /// ("Structural [2]", "Substrate [2]"). Anything else gives None, including null or a
        /// different case such as "finish 1 [4]", and CreateNewElementLayer rejects None.
        /// </summary>
        public static MaterialFunctionAssignment GetFunctionFromString(string function)
        {
            MaterialFunctionAssignment structuralFunction = MaterialFunctionAssignment.None;
            switch (function)
            {
                case "Finish 1 [4]":
                    structuralFunction = MaterialFunctionAssignment.Finish1;
                    break;
                case "Finish 2 [5]":
                    structuralFunction = MaterialFunctionAssignment.Finish2;
                    break;
                case "Structural [1]":
                    structuralFunction = MaterialFunctionAssignment.Structure;
                    break;
                case "Structure [1]":
                    structuralFunction = MaterialFunctionAssignment.Structure;
                    break;
                case "Structural [2]":
                    structuralFunction = MaterialFunctionAssignment.Substrate;
                    break;
                case "Substrate [2]":
                    structuralFunction = MaterialFunctionAssignment.Substrate;
                    break;
                case "Membrane Layer":
                    structuralFunction = MaterialFunctionAssignment.Membrane;
                    break;
                case "Thermal/Air Layer [3]":
                    structuralFunction = MaterialFunctionAssignment.Insulation;
                    break;
                default:
                    structuralFunction = MaterialFunctionAssignment.None;
                    break;
            }

            return structuralFunction;
        }

        /// <summary>
        /// Returns the first Level with the smallest Elevation. With no levels in doc, Min throws
        /// InvalidOperationException on the empty sequence. Equal elevations resolve to whichever
        /// level comes first in collector order. The exact == comparison finds a match because
        /// minElevation was taken from these same values.
        /// </summary>
        public static Level GetLowestLevel(Document doc)
        {
            var listLevels = new FilteredElementCollector(doc).OfClass(typeof(Level)).ToElements().ToList();
            double minElevation = listLevels.OfType<Level>().Min(m => m.Elevation);
            return listLevels.OfType<Level>().FirstOrDefault(m => m.Elevation == minElevation);
        }

        /// <summary>
        /// Multiplies millimetres by 0.0032808 feet per millimetre; for example 100 mm gives
        /// 0.32808 ft.
        /// </summary>
        public static double ConvertToFeet(double mm)
        {
            return mm * 0.0032808;
        }

        /// <summary>
        /// Writes value according to the parameter's storage type: Double and Integer only when the
        /// text parses under the current culture, String always. Unparsable numbers and ElementId
        /// parameters are left unchanged. Every exception is swallowed, including the
        /// NullReferenceException from a null par, so a parameter that could not be found or
        /// created is skipped silently. For example "1.5" sets 1.5 on a Double parameter but does
        /// nothing on an Integer one.
        /// </summary>
        public static void SetParameterValue(Parameter par, Element ele, string value)
        {
            try
            {
                double dblValue;
                if (par.StorageType == StorageType.Double && double.TryParse(value, out dblValue))
                {
                    par.Set(dblValue);
                }
                else if (par.StorageType == StorageType.Integer && int.TryParse(value, out int intValue))
                {
                    par.Set(intValue);
                }
                else if (par.StorageType == StorageType.String)
                {
                    par.Set(value);
                }
            }
            catch (Exception e)
            {
                return;
            }
        }
        /// <summary>
        /// Gets an element's parameter, Creates it if it doesn't exist and then sets it.
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="catSet"></param>
        /// <param name="paramName">Name of the Param to get or create as a shared Parameter</param>
        /// <param name="grpName"></param>
        /// <param name="paramType"></param>
        /// <param name="visible"></param>
        /// <param name="instanceBinding"></param>
        /// <returns></returns>
        public static Parameter GetOrCreateElemSharedParam(Element elem, CategorySet catSet, string paramName, string grpName, ForgeTypeId paramType, bool visible, bool instanceBinding)
        {
            // An existing parameter of the same name, matched case-insensitively, is returned
            // without touching the bindings or the shared parameter file.
            try
            {
                Parameter par = GetElemParam(elem, paramName);
                if (par != null)
                {
                    return par;
                }

                // Names not listed in GetParameterGroup give INVALID, which is passed on to the
                // binding unchanged.
                BuiltInParameterGroup parGroup = GetParameterGroup(paramName);
                BindSharedParamResult bindResult = BindSharedParam(elem.Document, catSet, paramName, grpName, parGroup, paramType, visible, instanceBinding);
                // After a successful bind the parameter is read back from the element. It appears
                // only when elem's category is in catSet; otherwise null comes back.
                if (bindResult == BindSharedParamResult.eSuccessfullyBound || bindResult == BindSharedParamResult.eAlreadyBound)
                {
                    return GetElemParam(elem, paramName);
                }
            }
            catch (Exception e)
            {
                // Any exception here gives null, which SetParameterValue then skips.
                return null;
            }

            return null;
        }

        /// <summary>
        /// Sets a Revit Element's grouping in the parameter browser
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        private static BuiltInParameterGroup GetParameterGroup(string paramName)
        {
            // Chooses the group each known shared parameter is listed under; for example
            // "TileSize" gives PG_GEOMETRY and "FireRating_ANZRS" gives PG_FIRE_PROTECTION.
            // Matching is exact and case-sensitive, and empty or unknown names both give INVALID.
            BuiltInParameterGroup parGroup = BuiltInParameterGroup.INVALID;
            switch (paramName)
            {
                case "System":
                    parGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "SystemType":
                    parGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "Discontinuous":
                    parGroup = BuiltInParameterGroup.PG_CONSTRAINTS;
                    break;
                case "Brand":
                    parGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "RoofType":
                    parGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "TileSize":
                    parGroup = BuiltInParameterGroup.PG_GEOMETRY;
                    break;
                case "GridType":
                    parGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "EdgeProfile":
                    parGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "TilePattern":
                    parGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "TileTexture":
                    parGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "TrackWidth":
                    parGroup = BuiltInParameterGroup.PG_GEOMETRY;
                    break;
                case "StudBMT":
                    parGroup = BuiltInParameterGroup.PG_GEOMETRY;
                    break;
                case "StructuralSpacing":
                    parGroup = BuiltInParameterGroup.PG_GEOMETRY;
                    break;
                case "MaxWallHeight_NLB":
                    parGroup = BuiltInParameterGroup.PG_STRUCTURAL;
                    break;
                case "HeightLimitingFactor":
                    parGroup = BuiltInParameterGroup.PG_STRUCTURAL;
                    break;
                case "MaxSpan":
                    parGroup = BuiltInParameterGroup.PG_STRUCTURAL;
                    break;
                case "MaxSpan_MidspanPointLoad":
                    parGroup = BuiltInParameterGroup.PG_STRUCTURAL;
                    break;
                case "LoadBearingNotes":
                    parGroup = BuiltInParameterGroup.PG_STRUCTURAL;
                    break;
                case "FireRating_ANZRS":
                    parGroup = BuiltInParameterGroup.PG_FIRE_PROTECTION;
                    break;
                case "FRLBasis":
                    parGroup = BuiltInParameterGroup.PG_FIRE_PROTECTION;
                    break;
                case "ASTM_E84_Properties":
                    parGroup = BuiltInParameterGroup.PG_FIRE_PROTECTION;
                    break;
                case "ISO_5660_Parts_1_2":
                    parGroup = BuiltInParameterGroup.PG_FIRE_PROTECTION;
                    break;
                case "EarlyFireReaction_ASNZS_3837":
                    parGroup = BuiltInParameterGroup.PG_FIRE_PROTECTION;
                    break;
                case "AcousticRating_ANZRS":
                    parGroup = BuiltInParameterGroup.PG_ACOUSTICS;
                    break;
                case "AcousticBasis":
                    parGroup = BuiltInParameterGroup.PG_ACOUSTICS;
                    break;
                case "AcousticNotes":
                    parGroup = BuiltInParameterGroup.PG_ACOUSTICS;
                    break;
                case "ImpactResistantLinings":
                    parGroup = BuiltInParameterGroup.PG_CONSTRUCTION;
                    break;
                case "MoistureResistantLinings":
                    parGroup = BuiltInParameterGroup.PG_CONSTRUCTION;
                    break;
                case "MouldResistantLinings":
                    parGroup = BuiltInParameterGroup.PG_CONSTRUCTION;
                    break;
                case "MinTotalR_Value":
                    parGroup = BuiltInParameterGroup.PG_ENERGY;
                    break;
                case "LR_Rating":
                    parGroup = BuiltInParameterGroup.PG_ACOUSTICS;
                    break;
                case "VOC_Emissions":
                    parGroup = BuiltInParameterGroup.PG_ACOUSTICS;
                    break;
                case "TileWeight":
                    parGroup = BuiltInParameterGroup.PG_IDENTITY_DATA;
                    break;
                case "AvgRecycledContent":
                    parGroup = BuiltInParameterGroup.PG_IDENTITY_DATA;
                    break;
                case "TilePrice":
                    parGroup = BuiltInParameterGroup.PG_IDENTITY_DATA;
                    break;
                case "SystemNotes":
                    parGroup = BuiltInParameterGroup.PG_TITLE;
                    break;
                case "GECA_GREENTAG_Certification":
                    parGroup = BuiltInParameterGroup.PG_MATERIALS;
                    break;
                case "CompanyContact":
                    parGroup = BuiltInParameterGroup.PG_TITLE;
                    break;
                case "ModifiedIssue_ANZRS":
                    parGroup = BuiltInParameterGroup.PG_TITLE;
                    break;
                case "Multiline Sheet Name":
                    parGroup = BuiltInParameterGroup.PG_GENERAL;
                    break;
                case "":
                    parGroup = BuiltInParameterGroup.INVALID;
                    break;
                default:
                    parGroup = BuiltInParameterGroup.INVALID;
                    break;
            }
            return parGroup;
        }

        /// <summary>
        /// Returns the definition named parName from defGrp, creating it with type parType and the
        /// given visibility when absent. An existing definition is returned as is, even if its type
        /// differs from parType. Any exception, including one from a null defGrp, gives null.
        /// </summary>
        public static Definition GetOrCreateSharedParamDefinition(DefinitionGroup defGrp, ForgeTypeId parType, string parName, bool visible)
        {
            try
            {
                var def = defGrp.Definitions.get_Item(parName);
                if (def == null)
                {
                    def = defGrp.Definitions.Create(new ExternalDefinitionCreationOptions(parName, parType){Visible = visible});
                }
                return def;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the shared parameter definition file of the application.
        /// MyDocuments\RevitSharedParameterFile.txt will be created and used if no shared parameter file is specified.
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public static DefinitionFile GetOrCreateSharedParamsFile(Application app)
        {
            // Uses the application's current shared parameter file. When its name is empty,
            // StreamWriter creates RevitSharedParameterFile.txt in the user's Personal folder, or
            // truncates it if it exists; the path is then assigned to the application and the file
            // opened. A null filename does not equal string.Empty, so it skips that branch. Any
            // exception gives null.
            string filepath = string.Empty;

            try
            {
                filepath = app.SharedParametersFilename;
                if (string.Empty == filepath)
                {
                    filepath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\RevitSharedParameterFile.txt";
                    StreamWriter fs = new StreamWriter(filepath);
                    fs.Close();
                    app.SharedParametersFilename = filepath;
                }
                return app.OpenSharedParameterFile();
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the group grpName from defFile, creating it when absent. A null defFile or any
        /// other exception gives null.
        /// </summary>
        public static DefinitionGroup GetOrCreateSharedParamsGroup(DefinitionFile defFile, string grpName)
        {
            try
            {
                var grp = defFile.Groups.get_Item(grpName);
                if (grp == null)
                {
                    grp = defFile.Groups.Create(grpName);
                }
                return grp;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Case-insensitive lookup by display name; see the three-argument overload.
        /// </summary>
        public static Parameter GetElemParam(Element elem, string name)
        {
            return GetElemParam(elem, name, false);
        }

        /// <summary>
        /// Walks elem.Parameters and returns the first one whose Definition.Name equals name, or
        /// null when none does. The comparison uses the current culture and ignores case unless
        /// matchCase is true. For example "type comments" finds "Type Comments" by default but not
        /// with matchCase. When two parameters share a display name, the one enumerated first is
        /// returned.
        /// </summary>
        public static Parameter GetElemParam(Element elem, string name, bool matchCase)
        {
            StringComparison compareOption = StringComparison.CurrentCultureIgnoreCase;
            if (matchCase)
            {
                compareOption = StringComparison.CurrentCulture;
            }
            foreach (Parameter par in elem.Parameters)
            {
                if (par.Definition.Name.Equals(name, compareOption))
                    return par;
            }

            return null;
        }

        /// <summary>
        /// Outcome codes for BindSharedParam. GetOrCreateElemSharedParam treats eAlreadyBound and
        /// eSuccessfullyBound alike as success.
        /// </summary>
        public enum BindSharedParamResult
        {
            eAlreadyBound = 0,
            eSuccessfullyBound = 1,
            eWrongParamType = 2,
            eWrongBindingType = 3,
            eFailed = 4
        }

        /// <summary>
        /// Binds an Elements Param to its categories through the parameters GUI.
        /// </summary>
        /// <param name="doc">Revit Document</param>
        /// <param name="catSet">List of Categories the Param will appear as.</param>
        /// <param name="paramName">Name of the Param to get or create as a shared Parameter</param>
        /// <param name="grpName"></param>
        /// <param name="parGroup"></param>
        /// <param name="paramType">The Type of Data it is Eg. string, integer, etc.</param>
        /// <param name="visible">Is the Value Readable in the GUI</param>
        /// <param name="instanceBinding">Is this an Instance not a Type</param>
        /// <returns>Declaration of if it is successfully bound, already present of failed.</returns>
        public static BindSharedParamResult BindSharedParam(Document doc, CategorySet catSet, String paramName, string grpName, BuiltInParameterGroup parGroup, ForgeTypeId paramType, bool visible, bool instanceBinding)
        {
            // Builds the definition through the file, group and definition helpers, and each
            // helper creates whatever is missing at its level.
            try
            {
                Application app = doc.Application;
                Definition def = GetOrCreateSharedParamDefinition(GetOrCreateSharedParamsGroup(GetOrCreateSharedParamsFile(app), grpName), paramType, paramName, visible);

                Binding binding = null;
                if (instanceBinding)
                {
                    binding = app.Create.NewInstanceBinding(catSet);
                }
                else
                {
                    binding = app.Create.NewTypeBinding(catSet);
                }
                // Insert returns false when the definition is already bound. ReInsert then
                // replaces that binding with this one and this group, so a repeated call for the
                // same name still reports eSuccessfullyBound. Both calls change the document and
                // need a transaction opened by the caller; without one they throw, and the catch
                // returns eFailed.
                if (doc.ParameterBindings.Insert(def, binding, parGroup))
                {
                    return BindSharedParamResult.eSuccessfullyBound;
                }
                else if (doc.ParameterBindings.ReInsert(def, binding, parGroup))
                {
                    return BindSharedParamResult.eSuccessfullyBound;
                }
                return BindSharedParamResult.eFailed;
            }
            catch (Exception e)
            {
                return BindSharedParamResult.eFailed;
            }


        }

        /// <summary>
        /// Resolves each layer's material name against doc. A replacement from materialReplacements
        /// is used only when a material of that name already exists in doc, and then the layer's
        /// Material is overwritten. Otherwise a name missing from doc is queued, and all queued
        /// names are imported in one pass through AddMaterialsToProject. For example, a layer
        /// "Gypsum" mapped to an existing "Board A" becomes "Board A"; if "Board A" were absent and
        /// "Gypsum" also absent, "Gypsum" would be queued.
        /// </summary>
        public static void CreateWallLayerMaterials(Document doc, ReadDB.Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            // The document's materials are read once before the loop, so names queued earlier in
            // the loop are not seen as present.
            IEnumerable<Material> masterMaterialList = GetMaterialList(doc);
            List<string> strAddMaterialList = new List<string>();

            foreach (ReadDB.Program.RevitElementLayer revitLayer in revitElement.LayerList)
            {
                if (revitLayer.Material != null)
                {
                    // Check if custom dictionary has a material replacement
                    string replacementMaterial;
                    // A missing key or a blank replacement means no swap, and the original name is
                    // checked instead.
                    string customMaterial = materialReplacements.TryGetValue(revitLayer.Material, out replacementMaterial) ? replacementMaterial : null;

                    // Check if that material is already present in the database
                    // Otherwise add it
                    if (!string.IsNullOrWhiteSpace(customMaterial) && masterMaterialList.Any(m => m.Name == customMaterial))
                    {
                        // This changes the in-memory record, so any later read of
                        // revitLayer.Material, such as in CreateNewElementLayer, sees the
                        // replacement.
                        revitLayer.Material = customMaterial;
                    }
                    else if (masterMaterialList.FirstOrDefault(m => m.Name == revitLayer.Material) == null)
                    {
                        // The same name may be queued twice when two layers share it.
                        // AddMaterialsToProject keeps materials through Contains, so duplicates
                        // have no further effect.
                        strAddMaterialList.Add(revitLayer.Material);
                    }

                }
            }

            if (strAddMaterialList.Count > 0)
            {
                AddMaterialsToProject(doc, strAddMaterialList);
            }
        }

        /// <summary>
        /// Imports several materials at once. The master file is opened, every material not in
        /// materialToAdd is deleted and unused assets are purged. The file is then saved and
        /// closed, loaded into variables.doc as a family, and the family is deleted. Names absent
        /// from the master file are simply not imported and are not added to
        /// Command.noMaterialList. If any step inside the second try throws, the method returns
        /// after closing the document, without loading anything.
        /// </summary>
        private static void AddMaterialsToProject(Document projectDoc, List<string> materialToAdd)
        {
            try
            {
                RevitBaseWorker revitWorker = new RevitBaseWorker();
                revitWorker.CreateTemporaryMasterMaterial();
            }
            catch (IOException e)
            {
                throw new IOException("Problem with user write Permissions in folder " + variables.TempFolderPath + ".\\n" + e.Message, e);
            }
            Document masterFamilyDocument = variables.uiapp.Application.OpenDocumentFile(variables.TempRevitMaterialPath);

            IEnumerable<Material> sourceElements =
                GetMaterialList(masterFamilyDocument);
            ICollection<ElementId> materialIdsToDelete = new List<ElementId>();

            foreach (var ele in sourceElements)
            {
                // Matching is exact and case-sensitive, because List<string>.Contains compares
                // strings ordinally.
                if (!materialToAdd.Contains(ele.Name))
                {
                    materialIdsToDelete.Add(ele.Id);
                }
            }

            try
            {
                Transaction tx = new Transaction(masterFamilyDocument, "Deleting materials");
                // The deletion is committed before PurgeMaterialAssetsNotInUse, whose own
                // transaction could not start while this one was open. Only after this commit do
                // the removed materials stop protecting their assets.
                tx.Start();
                masterFamilyDocument.Delete(materialIdsToDelete);
                tx.Commit();
                PurgeMaterialAssetsNotInUse(masterFamilyDocument);
                // Saving writes the trimmed file back to variables.TempRevitMaterialPath, which
                // LoadFamily reads below.
                masterFamilyDocument.Save();
            }
            catch (Exception e)
            {
                return;
            }
            finally
            {
                // The close sits in finally, so it runs on both the success path and the early
                // return, and the file is not held open when LoadFamily reads it.
                masterFamilyDocument.Close();
            }
            Family materialFamily = null;
            // This is the same load-then-delete step as in AddMaterialToProject. The loaded family
            // carries the kept materials into variables.doc, and deleting the family leaves them
            // in place.
            RevitWorkManager.InTransaction(variables.doc, "Batch Creating Materials", doc =>
                doc.LoadFamily(variables.TempRevitMaterialPath, out materialFamily));
            RevitWorkManager.InTransaction(variables.doc, "Batch Creating Materials", doc => doc.Delete(materialFamily.Id));

            // Temp files are removed last because LoadFamily above still reads the temporary file.
            new RevitBaseWorker().CleanupTempFiles();
        }
    }
}
