using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using static Obvivel.Revit2020.Worker.ReadDB.Program;
using Newtonsoft.Json;
using RevitPlugin.Adapter.R2020.Worker;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using View = Autodesk.Revit.DB.View;

namespace Obvivel.Revit2020.Worker
{
    /// <summary>
    /// This class contains collection of functions to add common elements to Revit Doc
    /// These include Materials, parameters, compound structures and levels
    /// </summary>
    public class RevitWorkerElements
    {
        #region Material Functions

        /// <summary>
        /// This Method checks if a material with the given name exists in the current Revit Document.
        /// If it exists it returns the material, otherwise it copies the material from the
        /// master material file into the document and returns it.
        /// </summary>
        /// <param name="dbMaterialName"></param>
        /// <returns></returns>
        public static Material AddOrGetMaterialByName(String dbMaterialName)
        {
            // Look for an existing material with the same name
            Material mat = GetMaterialByName(variables.doc, dbMaterialName);
            // An existing material is returned without opening the master material file.
            if (mat != null)
                return mat;

            try
            {
                new RevitBaseWorker().CreateTemporaryMasterMaterial();
            }
            catch (System.IO.IOException ioEx)
            {
                // The exception is rewrapped with the temp folder path, and the original stays as
                // the inner exception.
                throw new System.IO.IOException("Problem with user write Permissions in folder " + variables.TempFolderPath + ".\\n" + ioEx.Message, ioEx);
            }

            // The opened document is closed inside CreateIndividualMaterialFamily on every path, so
            // it is not closed here.
            Material loadedMaterial = AddMaterialToProject(variables.uiapp.Application.OpenDocumentFile(variables.TempRevitMaterialPath), dbMaterialName, dbMaterialName);

            // This runs after that close, and it also runs when the material was not found.
            new RevitBaseWorker().CleanupTempFiles();

            // This is null when the master file has no material of this name; the name is then
            // listed in Command.noMaterialList.
            return loadedMaterial;
        }


        /// <summary>
        /// Deletes every property set and appearance asset in doc that no material in doc
        /// references, and also keeps the fixed ids below.
        /// </summary>
        public static void PurgeMaterialAssetsNotInUse(Document doc)
        {
            List<int> materialAssetIds = new List<int>();
            List<int> appearanceAssetIds = new List<int>();

            foreach (Material mat in GetMaterialList(doc))
            {
                // A material without an asset gives -1 (InvalidElementId), which matches no
                // element.
                appearanceAssetIds.Add(mat.AppearanceAssetId.IntegerValue);

                materialAssetIds.Add(mat.StructuralAssetId.IntegerValue);
                materialAssetIds.Add(mat.ThermalAssetId.IntegerValue);
            }

            // These ids are kept as well, whether referenced or not.
            appearanceAssetIds.AddRange(new List<int>() { 2059, 2060, 2191, 2192, 2193, 2194, 2195, 2196 });

            // Structural and thermal assets are both PropertySetElement instances, so they share
            // one keep list.
            DeleteAllOfType(doc, materialAssetIds, typeof(PropertySetElement));
            DeleteAllOfType(doc, appearanceAssetIds, typeof(AppearanceAssetElement));
        }

        /// <summary>
        /// Deletes, in one transaction, every non-type element of the given class whose integer id
        /// is not in exclusionList.
        /// </summary>
        public static void DeleteAllOfType(Document doc, List<int> exclusionList, Type type)
        {
            IList<Element> classElements = (new FilteredElementCollector(doc)).WhereElementIsNotElementType().OfClass(type).ToElements();
            //Set element Ids to delete
            List<ElementId> PropertyIdsTodelete = new List<ElementId>();

            foreach (Element ele in classElements)
            {
                if (!exclusionList.Contains(ele.Id.IntegerValue))
                {
                    PropertyIdsTodelete.Add(ele.Id);
                }
            }

            // This starts its own transaction, so doc must have no open transaction when this is
            // called.
            using (Transaction t = new Transaction(doc, "Delete Assets"))
            {
                try
                {
                    t.Start();
                    //Delete Elements
                    doc.Delete(PropertyIdsTodelete);
                }
                finally
                {
                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Finds a Revit Material by Name
        /// Returns null if no material found
        /// </summary>
        /// <param name="dbMaterialName"></param>
        /// <returns></returns>
        public static Material GetMaterialByName(Document _doc, String dbMaterialName)
        {
            var elements = GetMaterialList(_doc).ToList();
            // The name match is exact and case-sensitive; the result is the first match or null.
            return elements.Find(m => m.Name == dbMaterialName);
        }

        public static IEnumerable<Material> GetMaterialList(Document _doc)
        {
            // This returns Material instances only; the category and class filters both apply.
            return new FilteredElementCollector(_doc)
                .WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Materials).OfClass(typeof(Material)).ToElements().Cast<Material>();
        }




        /// <summary>
        /// Reduces the master file to one material and saves it. It then loads that file into the
        /// active project as a family and deletes the family. Returns null when the master file has
        /// no such material.
        /// </summary>
        private static Material AddMaterialToProject(Document masterFamilyDocument, string materialName, string revitMaterialName)
        {
            if (!CreateIndividualMaterialFamily(masterFamilyDocument, materialName, revitMaterialName))
                return null;
            Family materialFamily = null;
            // materialFamily is filled by the out argument of LoadFamily and used by the next
            // transaction.
            RevitWorkManager.InTransaction(variables.doc, "Creating Material", doc => doc.LoadFamily(variables.TempRevitMaterialPath, out materialFamily));
            // The material brought in by the load stays in the project after its carrier family is
            // deleted. The name lookup below depends on that.
            RevitWorkManager.InTransaction(variables.doc, "Creating Material", doc => doc.Delete(materialFamily.Id));
            // The lookup uses materialName. The only caller passes the same value for both names,
            // so the rename in CreateIndividualMaterialFamily leaves the material findable.
            return GetMaterialByName(variables.doc, materialName);
        }

        /// <summary>
        /// Opens the donor material document and saves a Revit family with just the one material
        /// </summary>
        /// <param name="materialName"></param>
        /// <param name="revitMaterialName"></param>
        private static bool CreateIndividualMaterialFamily(Document masterFamilyDocument, string materialName, string revitMaterialName)
        {
            var matchingMaterial = GetMaterialByName(masterFamilyDocument, materialName);

            if (matchingMaterial == null)
            {
                // Each missing name is recorded once in the shared list.
                if (!Command.noMaterialList.Contains(materialName))
                    Command.noMaterialList.Add(materialName);

                // If the build-specific document does not contain our material, close and return
                masterFamilyDocument.Close();
                // The document is closed here, so the caller never closes it.
                return false;
            }

            var materials = GetMaterialList(masterFamilyDocument);

            // Ids are gathered before the transaction, so the deletion works from a fixed list.
            var materialIdsToDelete = materials
                .Where(m => m.Name != materialName)
                .Select(m => m.Id)
                .ToList();

            using (masterFamilyDocument.FamilyManager)
            {
                try
                {
                    // The rename and the deletion share one transaction.
                    RevitWorkManager.InTransaction(masterFamilyDocument, "Delete Other Materials", doc =>
                    {
                        if (doc.GetElement(matchingMaterial.Id) is Material elemMaterial)
                            elemMaterial.Name = revitMaterialName;
                        doc.Delete(materialIdsToDelete);
                    });

                    // Saving writes the reduced document back to its file, which
                    // AddMaterialToProject then loads by the same path.
                    masterFamilyDocument.Save();
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure in the transaction or the save yields false, and the caller then
                    // returns null. The material is listed as missing, as when it is not found.
                    if (!Command.noMaterialList.Contains(materialName))
                        Command.noMaterialList.Add(materialName);
                    return false; // Error occured, the the family will need to be updated or replaced
                }
                finally
                {
                    // The document is closed on every path, including after a successful save.
                    masterFamilyDocument.Close();
                }
            }
        }
        #endregion

        #region Add Parameters to Element
        /// <summary>
        /// This function blanks all of the Element Parameters
        /// </summary>
        /// <param name="ele"></param>
        public static void BlankAllParameterValues(Autodesk.Revit.DB.Element ele)
        {
            var parameters = ele.Parameters;

            // Only parameters that hold a value are blanked, and this must run inside an open
            // transaction. The first parameter that refuses an empty string throws out, leaving
            // the ones before it blanked.
            foreach (Autodesk.Revit.DB.Parameter p in parameters)
            {
                if (p.HasValue)
                {
                    try
                    {
                        p.SetValueString("");
                    }
                    catch (Exception e)
                    {
                        throw;
                    }
                };
            }
        }

        /// <summary>
        /// This Function creates new parameters and adds them to the element.
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="revitElement"></param>
        public static void AddParameters(Document doc, Autodesk.Revit.DB.Element ele, RevitElement revitElement)
        {
            Autodesk.Revit.DB.CategorySet catSet = doc.Application.Create.NewCategorySet();
            // Shared parameters first bound here apply to both walls and ceilings. Binding only
            // happens when the element lacks the parameter.
            catSet.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Ceilings));
            catSet.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls));
            string val = "";
            // TryGetValue sets val to null when the key is absent, so the preceding "" is always
            // overwritten. A missing key reaches SetParameterValue as null; the same holds for
            // every pair below.
            revitElement.ParameterList.TryGetValue("Model", out val);
            SetParameterValue(GetElemParam(ele, "Model"), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("Manufacturer", out val);
            SetParameterValue(GetElemParam(ele, "Manufacturer"), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("TypeComments", out val);
            SetParameterValue(GetElemParam(ele, "Type Comments"), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("Description", out val);
            SetParameterValue(GetElemParam(ele, "Description"), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("AssemblyCode", out val);
            SetParameterValue(GetElemParam(ele, "Assembly Code"), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("URL", out val);
            SetParameterValue(GetElemParam(ele, "URL"), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("TypeImage", out val);
            // Without a file name (key absent or empty) the Type Image is left as it was.
            if (!string.IsNullOrEmpty(val))
            {
                // Images are reused by full path, so a file under the same path string is imported
                // once per document.
                ImageType imgType = GetOrAddImage(doc, Path.Combine(variables.ImagePath, val));
                GetElemParam(ele, "Type Image").Set(imgType.Id);
            }

            val = "";
            revitElement.ParameterList.TryGetValue("System", out val);
            // The group name selects the group in the shared parameter file. Fire, acoustic and
            // issue parameters go under "ANZRS", the rest under "Obvivel".
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "System", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("SystemType", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "SystemType", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("Brand", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "Brand", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("StudBMT", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "StudBMT", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("StructuralSpacing", out val);
            // This is an Integer parameter, so only whole-number text is written.
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "StructuralSpacing", "Obvivel", ParameterType.Integer, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("LoadBearingNotes", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "LoadBearingNotes", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("FireRating_ANZRS", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "FireRating_ANZRS", "ANZRS", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("FRLBasis", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "FRLBasis", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("AcousticRating_ANZRS", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "AcousticRating_ANZRS", "ANZRS", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("AcousticBasis", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "AcousticBasis", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("AcousticNotes", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "AcousticNotes", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("MouldResistantLinings", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "MouldResistantLinings", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("MinTotalR_Value", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "MinTotalR_Value", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("SystemNotes", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "SystemNotes", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("GECA_GREENTAG_Certification", out val);
            // URL parameters store text, so the value is written as given.
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "GECA_GREENTAG_Certification", "Obvivel", ParameterType.URL, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("ObvivelContact", out val);
            // The dictionary key and the parameter name differ here. GetParameterGroup is keyed by
            // the parameter name, so CompanyContact is the name listed there.
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "CompanyContact", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("ModifiedIssue_ANZRS", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "ModifiedIssue_ANZRS", "ANZRS", ParameterType.Text, true, false), ele, val);
        }

        private static ImageType GetOrAddImage(Document doc, String imagePath)
        {
            ImageType img=null;
            // useRelativePath is false, so the absolute path is stored. That is the value
            // GetImageTypeByName compares against.
            ImageTypeOptions ImageTypeOption = new ImageTypeOptions(imagePath, false, ImageTypeSource.Import);
            img = GetImageTypeByName(doc, imagePath);
            if (img != null)
                return img;
            img = ImageType.Create(doc, ImageTypeOption);
            return img;
        }

        private static ImageType GetImageTypeByName(Document doc, string imagePath)
        {
            var elements = (new FilteredElementCollector(doc)).WhereElementIsElementType().OfCategory(BuiltInCategory.OST_RasterImages).OfClass(typeof(ImageType))
                .ToElements().ToList();
            // The path comparison is exact and case-sensitive, so a differently written path to
            // the same file imports a second image.
            return elements.Find(m => m is ImageType && (m as ImageType).Path == imagePath) as ImageType;
        }

        /// <summary>
        /// This Function creates new walls parameters and adds them to the element.
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="revitElement"></param>
        public static void AddParametersWalls(Document doc, Autodesk.Revit.DB.Element ele, RevitElement revitElement)
        {
            Autodesk.Revit.DB.CategorySet catSet = doc.Application.Create.NewCategorySet();
            // Wall-only parameters are bound to the walls category alone.
            catSet.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls));
            String val = "";

            revitElement.ParameterList.TryGetValue("Function", out val);
            Autodesk.Revit.DB.Parameter par = GetElemParam(ele, "Function");
            // The Function parameter is set only when the element has it. An unknown or missing
            // value becomes 0, the same as Interior.
            if (par != null)
                par.Set(ParameterFunctionConvertToInt(val));

            revitElement.ParameterList.TryGetValue("Discontinuous", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "Discontinuous", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("TrackWidth", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "TrackWidth", "Obvivel", ParameterType.Integer, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("MaxWallHeight_NLB", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "MaxWallHeight_NLB", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("HeightLimitingFactor", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "HeightLimitingFactor", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("ImpactResistantLinings", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "ImpactResistantLinings", "Obvivel", ParameterType.Text, true, false), ele, val);

            val = "";
            revitElement.ParameterList.TryGetValue("MoistureResistantLinings", out val);
            SetParameterValue(GetOrCreateElemSharedParam(ele, catSet, "MoistureResistantLinings", "Obvivel", ParameterType.Text, true, false), ele, val);
        }

        /// <summary>
        /// This method converts a string value returned from the database and returns an integer representation of the
        /// value to be applied to the database.
        /// </summary>
        /// <param name="value">parameter value string</param>
        /// <returns></returns>
        private static int ParameterFunctionConvertToInt(string value)
        {
            // The match is exact and case-sensitive, and the integers follow Revit's WallFunction
            // values (Interior 0, Exterior 1, Coreshaft 5). Anything else, including null, gives
            // 0.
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
        /// This Function creates new ceiling parameters and adds them to the ceiling type.
        /// </summary>
        /// <param name="newCeilingType"></param>
        /// <param name="revitElement"></param>
        public static void AddParametersCeiling(Document doc, CeilingType newCeilingType, RevitElement revitElement)
        {
            Autodesk.Revit.DB.CategorySet catSet = doc.Application.Create.NewCategorySet();
            // Ceiling-only parameters are bound to the ceilings category alone.
            catSet.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Ceilings));
            string val = "";

            revitElement.ParameterList.TryGetValue("RoofType", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "RoofType", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("TileSize", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "TileSize", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("GridType", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "GridType", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("EdgeProfile", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "EdgeProfile", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("TilePattern", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "TilePattern", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("TileTexture", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "TileTexture", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("MaxSpan", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "MaxSpan", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("MaxSpan_MidspanPointLoad", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "MaxSpan_MidspanPointLoad", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("ASTM_E84_Properties", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "ASTM_E84_Properties", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("ISO_5660_Parts_1_2", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "ISO_5660_Parts_1_2", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("EarlyFireReaction_ASNZS_3837", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "EarlyFireReaction_ASNZS_3837", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("LR_Rating", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "LR_Rating", "Obvivel", (ParameterType)172, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("VOC_Emissions", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "VOC_Emissions", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("VOC_Emissions", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "VOC_Emissions", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("TileWeight", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "TileWeight", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("AvgRecycledContent", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "AvgRecycledContent", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);

            val = "";
            revitElement.ParameterList.TryGetValue("TilePrice", out val);
            SetParameterValue(GetOrCreateElemSharedParam(newCeilingType, catSet, "TilePrice", "Obvivel", ParameterType.Text, true, false), newCeilingType, val);
        }

        public  static void AddParametersMaterial(Material mat)
        {
        }
        #endregion

        #region Get Element By Name

        /// <summary>
        /// This Function gets the basic ceiling type to be used as a template family to set specific ceiling types
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static CeilingType GetBasicCeilingTypeToDuplicate(Document doc)
        {
            CeilingType ceilingType = null;

            foreach (Element ele in (new FilteredElementCollector(doc)).WhereElementIsElementType().OfCategory(BuiltInCategory.OST_Ceilings).OfClass(typeof(CeilingType))
                .ToElements().ToList())
            {
                ceilingType = ele as CeilingType;
                // This returns the first ceiling type that has a compound structure, so it can
                // take layers.
                if (ceilingType != null && ceilingType.GetCompoundStructure() != null && ceilingType.Category == doc.Settings.Categories.get_Item(BuiltInCategory.OST_Ceilings))
                {
                    return ceilingType;
                }
            }
            // If no type qualifies, this is the last type examined, which may have no compound
            // structure. It is null when the document has no ceiling types.
            return ceilingType;
        }

        /// <summary>
        /// This Function gets already existing Ceiling type
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="revitFamilyTypeName"></param>
        /// <returns></returns>
        public static CeilingType GetCeilingByName(Document _doc, String revitFamilyTypeName)
        {
            var elements = (new FilteredElementCollector(_doc)).WhereElementIsElementType().OfCategory(BuiltInCategory.OST_Ceilings).OfClass(typeof(CeilingType))
                .ToElements().ToList();
            // The name match is exact and case-sensitive; the result is the first match or null.
            return elements.Find(m => m is CeilingType && (m as CeilingType).Name == revitFamilyTypeName) as CeilingType;
        }

        /// <summary>
        /// This Function gets already existing Wall type
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="wallTypeName"></param>
        /// <returns></returns>
        public static WallType GetWallByName(Document _doc, String wallTypeName)
        {
            var elements = (new FilteredElementCollector(_doc)).WhereElementIsElementType().OfCategory(BuiltInCategory.OST_Walls).OfClass(typeof(WallType))
                .ToElements().ToList();
            // The name match is exact and case-sensitive; the result is the first match or null.
            return elements.Find(m => m is WallType && (m as WallType).Name == wallTypeName) as WallType;
        }

        /// <summary>
        /// This Function gets the basic wall types to be used as templates to set specific wall types
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static List<WallType> GetBasicWallTypeToDuplicate(Document doc)
        {
            IList<Element> classElements = (new FilteredElementCollector(doc)).WhereElementIsElementType().OfCategory(BuiltInCategory.OST_Walls).OfClass(typeof(WallType)).ToElements();
            WallType WT = null;
            List<WallType> ele_list = new List<WallType>();
            // Types are collected only when more than one wall type exists, so a document with a
            // single wall type yields an empty list. Curtain and stacked wall types are excluded
            // by the Basic check.
            if (classElements.Count > 1)
            {
                foreach (Element ele in classElements)
                {
                    WT = ele as WallType;
                    if (WT != null && WT.Kind == WallKind.Basic)
                    {
                        ele_list.Add(WT);
                    }
                }
            }
            return ele_list;
        }

        #endregion

        #region Create Compound Structure/Layers
        /// <summary>
        /// This function creates the ceiling compound structure 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="revitElement"></param>
        /// <param name="newCeilingType"></param>
        /// <returns></returns>
        public static CompoundStructure CreateCeilingLayers(Document doc, RevitElement revitElement, CeilingType newCeilingType)
        {
            IList<CompoundStructureLayer> layer_list = new List<CompoundStructureLayer>();
            // initialise the amount of exterior and interior boundary layers to check if an exterior and/or interior layer exists
            int layersInterior = 0, layersExterior = 0;

            // Loop through layers from database
            foreach (RevitElementLayer revitLayer in revitElement.LayerList)
            {
                // create layer and append it to layer list
                CompoundStructureLayer newLayer = CreateNewElementLayer(revitLayer, ref layersExterior, ref layersInterior);
                layer_list.Add(newLayer);
            }

            // Set the CompoundStructure with the layers created
            CompoundStructure cs = newCeilingType.GetCompoundStructure();
            // Revit orders layers from the exterior side inward, and the shell counts below take
            // that many layers from each end. Layers flagged Exterior or Interior are therefore
            // taken to sit at those ends of LayerList; only the counts are used, not the
            // positions.
            cs.SetLayers(layer_list);

            // Shell counts are applied only when at least one layer is left for the core. Example:
            // 5 layers with 1 exterior and 2 interior give shells of 1 and 2 and a core of 2. With
            // 3 layers flagged 1 exterior and 2 interior no core is left, so both shells are set
            // to 0 and every layer becomes core.
            if ((layersExterior + layersInterior) < layer_list.Count)
            {
                cs.SetNumberOfShellLayers(ShellLayerType.Exterior, layersExterior);
                cs.SetNumberOfShellLayers(ShellLayerType.Interior, layersInterior);
            }
            else
            {
                cs.SetNumberOfShellLayers(ShellLayerType.Exterior, 0);
                cs.SetNumberOfShellLayers(ShellLayerType.Interior, 0);
            }
            
            return cs;
        }

        /// <summary>
        /// This function creates a Wall's compound structure and returns it
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="revitElement"></param>
        /// <param name="newWallType"></param>
        /// <returns></returns>
        public static CompoundStructure CreateWallLayers(Document doc, RevitElement revitElement, WallType newWallType)
        {
            IList<CompoundStructureLayer> layer_list = new List<CompoundStructureLayer>();
            // initialise the amount of exterior and interior boundary layers to check if an exterior and/or interior layer exists
            int layersInterior = 0, layersExterior = 0;

            // Loop through layers from database
            foreach (RevitElementLayer revitLayer in revitElement.LayerList)
            {
                // create layer and append it to layer list
                CompoundStructureLayer newLayer = CreateNewElementLayer(revitLayer, ref layersExterior, ref layersInterior);
                layer_list.Add(newLayer);
            }

            // Set the CompoundStructure with the layers created
            CompoundStructure cs = newWallType.GetCompoundStructure();
            cs.SetLayers(layer_list);

            // Same core rule as for ceilings. Example: 4 layers with 1 exterior and 1 interior
            // give shells of 1 and 1 and a core of 2.
            if ((layersExterior + layersInterior) < layer_list.Count)
            {
                cs.SetNumberOfShellLayers(ShellLayerType.Exterior, layersExterior);
                cs.SetNumberOfShellLayers(ShellLayerType.Interior, layersInterior);
            }
            else
            {
                cs.SetNumberOfShellLayers(ShellLayerType.Exterior, 0);
                cs.SetNumberOfShellLayers(ShellLayerType.Interior, 0);
            }

            return cs;
        }

        /// <summary>
        /// This Function creates a new layer to be added to a compund structure
        /// </summary>
        /// <param name="RevitLayer">database layer to be created</param>
        /// <param name="layersExterior">count of exterior boundary layers</param>
        /// <param name="layersInterior">count of interior boundary layers</param>
        /// <returns></returns>
        private static CompoundStructureLayer CreateNewElementLayer(RevitElementLayer RevitLayer, ref int layersExterior, ref int layersInterior)
        {
            CompoundStructureLayer newLayer = new CompoundStructureLayer();
            // Trim allows surrounding spaces in the database value. A null function maps to None,
            // which is rejected below.
            newLayer.Function = GetFunctionFromString(RevitLayer.Function?.Trim());
            if (newLayer.Function == MaterialFunctionAssignment.None)
                throw new MissingFieldException($"Layer number {RevitLayer.LayerNumber} has an incorrect or empty function.");
            if (RevitLayer.Material == null)
                throw new MissingFieldException($"Layer number {RevitLayer.LayerNumber} does not have an associated material.");
         
            // This may open the master material file and load into the active project when the
            // name is not there yet.
            Material obvivelMaterial = AddOrGetMaterialByName(RevitLayer.Material);
            // When the master file lacks the material, the layer keeps its default material.
            if (obvivelMaterial != null)
                newLayer.MaterialId = obvivelMaterial.Id;
            // The the thickness of a membrane layer cannot be changed
            if (RevitLayer.IsLayerMembraneLayer == false)
            {
                // Thickness is in millimetres. Example: 12.5 mm × 0.0032808 = 0.041010 ft.
                newLayer.Width = ConvertToFeet(RevitLayer.Thickness);
            }

            // Only the counts are kept, and they drive the shell setup in CreateWallLayers and
            // CreateCeilingLayers.
            if (RevitLayer.WallBoundaryLayer == RevitData.WallBoundaryLayer.Exterior) layersExterior++;
            if (RevitLayer.WallBoundaryLayer == RevitData.WallBoundaryLayer.Interior) layersInterior++;
     
            return newLayer;
        }

        public static MaterialFunctionAssignment GetFunctionFromString(string function)
        {
            MaterialFunctionAssignment returnValue = MaterialFunctionAssignment.None;
            // Labels must match exactly, including case and the bracketed number. "Structural [1]"
            // and "Structure [1]" both map to Structure, and "Structural [2]" maps to Substrate.
            // Any other text gives None, which CreateNewElementLayer rejects.
            switch (function)
            {
                case "Finish 1 [4]":
                    returnValue = MaterialFunctionAssignment.Finish1;
                    break;
                case "Finish 2 [5]":
                    returnValue = MaterialFunctionAssignment.Finish2;
                    break;
                case "Structural [1]":
                    returnValue = MaterialFunctionAssignment.Structure;
                    break;
                case "Structure [1]":
                    returnValue = MaterialFunctionAssignment.Structure;
                    break;
                case "Structural [2]":
                    returnValue = MaterialFunctionAssignment.Substrate;
                    break;
                case "Substrate [2]":
                    returnValue = MaterialFunctionAssignment.Substrate;
                    break;
                case "Membrane Layer":
                    returnValue = MaterialFunctionAssignment.Membrane;
                    break;
                case "Thermal/Air Layer [3]":
                    returnValue = MaterialFunctionAssignment.Insulation;
                    break;
                default:
                    returnValue = MaterialFunctionAssignment.None;
                    break;
            }
            return returnValue;
        }
        #endregion

        #region General Methods

        /// <summary>
        /// This Function gets the lowest level element in the given document
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static Level GetLowestLevel(Document doc)
        {
            var elements = (new FilteredElementCollector(doc)).OfClass(typeof(Level)).ToElements().ToList();
            // Min throws InvalidOperationException when the document has no levels.
            double elevation = elements.OfType<Level>().Min(m => m.Elevation);
            // Exact equality is safe because the value compared is the one Min read. With ties,
            // the first level in collector order is returned.
            return elements.OfType<Level>().FirstOrDefault(m => m.Elevation == elevation);
        }

        /// <summary>
        /// This Function converts a mm value to to Revit Imperial units (feet)
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static double ConvertToFeet(double mm) { return (mm * 0.0032808); }

        /// <summary>
        /// This Function takes a given String Value and sets the Element Family Parameters Equal to the String Values 
        /// </summary>
        /// <param name="par"></param>
        /// <param name="ele"></param>
        /// <param name="value"></param>
        public static void SetParameterValue(Autodesk.Revit.DB.Parameter par, Autodesk.Revit.DB.Element ele, String value)
        {
            // Any failure is swallowed and the parameter is left unchanged. This covers a null par
            // from a missing parameter and a read-only parameter.
            try
            {
                // Double values are written as parsed, in Revit internal units, with no
                // conversion. TryParse uses the current culture's number format. Text that does
                // not parse leaves the parameter as it was.
                if (par.StorageType == StorageType.Double)
                {
                    double n_value;
                    if (double.TryParse(value, out n_value))
                        par.Set(n_value);
                }
                else if (par.StorageType == StorageType.Integer)
                {
                    int n_value;
                    // Example: "600" gives 600, while "600.5" or empty text fails to parse and the
                    // value stays as it was.
                    if (int.TryParse(value, out n_value))
                        par.Set(n_value);
                }
                else if (par.StorageType == StorageType.String)
                {
                    // String parameters take the text as given, including a null passed on from a
                    // missing dictionary key.
                    par.Set(value);
                }
            }
            catch (Exception localex)
            {
            }
        }

        /// <summary>
        /// This Function returns a parameter of an element by name, if the parameter does not exist, it creates a new 
        /// parameter and adds it to the element
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="catSet"></param>
        /// <param name="paramName"></param>
        /// <param name="grpName"></param>
        /// <param name="paramType"></param>
        /// <param name="visible"></param>
        /// <param name="instanceBinding"></param>
        /// <returns></returns>
        public static Autodesk.Revit.DB.Parameter GetOrCreateElemSharedParam(Autodesk.Revit.DB.Element elem, CategorySet catSet, String paramName, String grpName, ParameterType paramType, bool visible, bool instanceBinding)
        {
            try
            {
                // Any parameter with this name, built-in or shared, matched without regard to
                // case, is returned as it is. No binding happens then, and its type and group are
                // not checked.
                Autodesk.Revit.DB.Parameter par = GetElemParam(elem, paramName);
                if (par != null) return par;

                // Names not listed in GetParameterGroup get INVALID.
                BuiltInParameterGroup grp = GetParameterGroup(paramName);

                BindSharedParamResult rslt = BindSharedParam(elem.Document, catSet, paramName, grpName, grp, paramType, visible, instanceBinding);
                // On a null return, SetParameterValue writes nothing, because its catch absorbs
                // the null parameter.
                if ((rslt != BindSharedParamResult.eSuccessfullyBound) && (rslt != BindSharedParamResult.eAlreadyBound))
                    return null;

                // The parameter is read again because the binding adds it to elements of the bound
                // categories.
                return GetElemParam(elem, paramName);
            }
            catch (Exception localex)
            {
                return null;
            }
        }

        /// <summary>
        /// This Function gets the Parameter Group to be another Parameter Group
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        private static BuiltInParameterGroup GetParameterGroup(string paramName)
        {
            BuiltInParameterGroup _parameterGroup = BuiltInParameterGroup.INVALID;
            switch (paramName)
            {
                case "System":
                    _parameterGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "SystemType":
                    _parameterGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "Discontinuous":
                    _parameterGroup = BuiltInParameterGroup.PG_SECONDARY_END;
                    break;
                case "Brand":
                    _parameterGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "RoofType":
                    _parameterGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "TileSize":
                    _parameterGroup = BuiltInParameterGroup.PG_GEOMETRY;
                    break;
                case "GridType":
                    _parameterGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "EdgeProfile":
                    _parameterGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "TilePattern":
                    _parameterGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "TileTexture":
                    _parameterGroup = BuiltInParameterGroup.PG_DATA;
                    break;
                case "TrackWidth":
                    _parameterGroup = BuiltInParameterGroup.PG_GEOMETRY;
                    break;
                case "StudBMT":
                    _parameterGroup = BuiltInParameterGroup.PG_GEOMETRY;
                    break;
                case "StructuralSpacing":
                    _parameterGroup = BuiltInParameterGroup.PG_GEOMETRY;
                    break;
                case "MaxWallHeight_NLB":
                    _parameterGroup = BuiltInParameterGroup.PG_STRUCTURAL_ANALYSIS;
                    break;
                case "HeightLimitingFactor":
                    _parameterGroup = BuiltInParameterGroup.PG_STRUCTURAL_ANALYSIS;
                    break;
                case "MaxSpan":
                    _parameterGroup = BuiltInParameterGroup.PG_STRUCTURAL_ANALYSIS;
                    break;
                case "MaxSpan_MidspanPointLoad":
                    _parameterGroup = BuiltInParameterGroup.PG_STRUCTURAL_ANALYSIS;
                    break;
                case "LoadBearingNotes":
                    _parameterGroup = BuiltInParameterGroup.PG_STRUCTURAL_ANALYSIS;
                    break;
                case "FireRating_ANZRS":
                    _parameterGroup = BuiltInParameterGroup.PG_REBAR_ARRAY;
                    break;
                case "FRLBasis":
                    _parameterGroup = BuiltInParameterGroup.PG_REBAR_ARRAY;
                    break;
                case "ASTM_E84_Properties":
                    _parameterGroup = BuiltInParameterGroup.PG_REBAR_ARRAY;
                    break;
                case "ISO_5660_Parts_1_2":
                    _parameterGroup = BuiltInParameterGroup.PG_REBAR_ARRAY;
                    break;
                case "EarlyFireReaction_ASNZS_3837":
                    _parameterGroup = BuiltInParameterGroup.PG_REBAR_ARRAY;
                    break;
                case "AcousticRating_ANZRS":
                    _parameterGroup = BuiltInParameterGroup.PG_ANALYSIS_RESULTS;
                    break;
                case "AcousticBasis":
                    _parameterGroup = BuiltInParameterGroup.PG_ANALYSIS_RESULTS;
                    break;
                case "AcousticNotes":
                    _parameterGroup = BuiltInParameterGroup.PG_ANALYSIS_RESULTS;
                    break;
                case "ImpactResistantLinings":
                    _parameterGroup = BuiltInParameterGroup.PG_STRUCTURAL_FOUNDATION;
                    break;
                case "MoistureResistantLinings":
                    _parameterGroup = BuiltInParameterGroup.PG_STRUCTURAL_FOUNDATION;
                    break;
                case "MouldResistantLinings":
                    _parameterGroup = BuiltInParameterGroup.PG_STRUCTURAL_FOUNDATION;
                    break;
                case "MinTotalR_Value":
                    _parameterGroup = BuiltInParameterGroup.PG_ENERGY_ANALYSIS;
                    break;
                case "LR_Rating":
                    _parameterGroup = BuiltInParameterGroup.PG_ANALYSIS_RESULTS;
                    break;
                case "VOC_Emissions":
                    _parameterGroup = BuiltInParameterGroup.PG_ANALYSIS_RESULTS;
                    break;
                case "TileWeight":
                    _parameterGroup = BuiltInParameterGroup.PG_MATERIALS;
                    break;
                case "AvgRecycledContent":
                    _parameterGroup = BuiltInParameterGroup.PG_MATERIALS;
                    break;
                case "TilePrice":
                    _parameterGroup = BuiltInParameterGroup.PG_MATERIALS;
                    break;
                case "SystemNotes":
                    _parameterGroup = BuiltInParameterGroup.PG_TITLE;
                    break;
                case "GECA_GREENTAG_Certification":
                    _parameterGroup = BuiltInParameterGroup.PG_VISIBILITY;
                    break;
                case "CompanyContact":
                    _parameterGroup = BuiltInParameterGroup.PG_TITLE;
                    break;
                case "ModifiedIssue_ANZRS":
                    _parameterGroup = BuiltInParameterGroup.PG_TITLE;
                    break;
                case "Multiline Sheet Name":
                    _parameterGroup = BuiltInParameterGroup.PG_TEXT;
                    break;
                case "":
                    _parameterGroup = BuiltInParameterGroup.INVALID;
                    break;
                default:
                    _parameterGroup = BuiltInParameterGroup.INVALID;
                    break;
            }
            return _parameterGroup;
        }

        /// <summary>
        /// This Function gets or creates Shared Parameter Definition with name
        /// </summary>
        /// <param name="defGrp"></param>
        /// <param name="parType"></param>
        /// <param name="parName"></param>
        /// <param name="visible"></param>
        /// <returns></returns>
        public static Definition GetOrCreateSharedParamDefinition(DefinitionGroup defGrp, ParameterType parType, String parName, bool visible)
        {
            try
            {
                // An existing definition is returned whatever its parameter type, so a differing
                // parType is not applied.
                Definition def = defGrp.Definitions.get_Item(parName);
                if (def == null)
                {
                    ExternalDefinitionCreationOptions opt = new ExternalDefinitionCreationOptions(parName, parType);
                    opt.Visible = visible;
                    def = defGrp.Definitions.Create(opt);
                }
                return def;
            }
            catch (Exception localex)
            {
                return null;
            }
        }

        /// <summary>
        /// This Function gets or creates Shared Parameter Definition File
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public static DefinitionFile GetOrCreateSharedParamsFile(Autodesk.Revit.ApplicationServices.Application app)
        {
            String filename = String.Empty;
            try
            {
                filename = app.SharedParametersFilename;
                // Only an empty setting leads to creating a file. A set path goes straight to
                // OpenSharedParameterFile.
                if (String.Empty == filename)
                {
                    filename = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\RevitSharedParameterFile.txt";
                    // StreamWriter creates the file, or truncates an existing file of that name to
                    // zero length. Closing it leaves an empty shared parameter file.
                    StreamWriter stream = new System.IO.StreamWriter(filename);
                    stream.Close();
                    // This changes the application's shared parameter file setting, not just this
                    // document's.
                    app.SharedParametersFilename = filename;
                }
                return app.OpenSharedParameterFile();

            }
            catch (Exception localex)
            {
                return null;
            }

        }

        /// <summary>
        /// This Function gets or creates Shared Parameter Definition Group
        /// </summary>
        /// <param name="defFile"></param>
        /// <param name="grpName"></param>
        /// <returns></returns>
        public static DefinitionGroup GetOrCreateSharedParamsGroup(DefinitionFile defFile, String grpName)
        {
            try
            {
                // Groups created here are written to the shared parameter file.
                DefinitionGroup defGrp = defFile.Groups.get_Item(grpName);

                if (defGrp == null)
                {
                    defGrp = defFile.Groups.Create(grpName);
                }
                return defGrp;
            }
            catch (Exception localex)
            {
                return null;

            }

        }

        /// <summary>
        /// This Function Gets the paramters of the element with name and matching cases
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Autodesk.Revit.DB.Parameter GetElemParam(Autodesk.Revit.DB.Element elem, String name)
        {
            return GetElemParam(elem, name, false);
        }

        /// <summary>
        /// This Function Gets the paramters of the element with name and matching cases
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="name"></param>
        /// <param name="matchCase"></param>
        /// <returns></returns>
        public static Autodesk.Revit.DB.Parameter GetElemParam(Autodesk.Revit.DB.Element elem, String name, bool matchCase)
        {
            StringComparison ic = StringComparison.CurrentCultureIgnoreCase;
            if (matchCase) ic = StringComparison.CurrentCulture;
            foreach (Autodesk.Revit.DB.Parameter p in elem.Parameters)
            {
                // The first parameter whose name matches wins. With matchCase false the comparison
                // ignores case under the current culture, so "model" finds "Model".
                if (p.Definition.Name.Equals(name, ic))
                    return p;
            }
            return null;
        }

        /// <summary>
        /// eAlreadyBound and eSuccessfullyBound both count as usable in GetOrCreateElemSharedParam;
        /// the other values are treated as failure.
        /// </summary>
        public enum BindSharedParamResult
        {
            eAlreadyBound,
            eSuccessfullyBound,
            eWrongParamType,
            eWrongBindingType,
            eFailed
        }

        /// <summary>
        /// This Function binds a shared parameter to an element
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="catSet"></param>
        /// <param name="paramName"></param>
        /// <param name="grpName"></param>
        /// <param name="parGroup"></param>
        /// <param name="paramType"></param>
        /// <param name="visible"></param>
        /// <param name="instanceBinding"></param>
        /// <returns></returns>
        public static BindSharedParamResult BindSharedParam(Document doc, CategorySet catSet, String paramName, String grpName, BuiltInParameterGroup parGroup, ParameterType paramType, bool visible, bool instanceBinding)
        {
            try
            {
                Autodesk.Revit.ApplicationServices.Application app = doc.Application;
                // A null file, group or definition anywhere in this chain ends in an exception
                // caught below and reported as eFailed.
                Definition def = GetOrCreateSharedParamDefinition(GetOrCreateSharedParamsGroup(GetOrCreateSharedParamsFile(app), grpName), paramType, paramName, visible);
                Binding bind = null;
                if (instanceBinding)
                {
                    // Every call in this file passes false, so the values are held on the wall or
                    // ceiling type rather than on instances.
                    bind = app.Create.NewInstanceBinding(catSet);
                }
                else
                {
                    bind = app.Create.NewTypeBinding(catSet);
                }
                // Changing ParameterBindings needs an open transaction on doc.
                if (doc.ParameterBindings.Insert(def, bind, parGroup))
                {
                    return BindSharedParamResult.eSuccessfullyBound;
                }
                // Insert returns false when the definition is already bound. ReInsert then
                // replaces that binding, so its categories become exactly catSet and any others it
                // had are dropped.
                if (doc.ParameterBindings.ReInsert(def, bind, parGroup))
                {
                    return BindSharedParamResult.eSuccessfullyBound;
                }
                return BindSharedParamResult.eFailed;
            }
            catch (Exception localex)
            {
                return BindSharedParamResult.eFailed;
            }
        }

        #endregion

        #region Create Wall Layer Materials

        /// <summary>
        /// This method a wall layers material names it matches them with actual revit materials in the revit document,
        /// if a match is found it no action is required, if a material in not matched to a revit material in the document
        /// it retrives the material form the master material file and adds it to the current active document
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="revitElement"></param>
        /// <param name="materialReplacements"></param>
        public static void CreateWallLayerMaterials(Document doc, RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            // These are the materials present in the project at the start; names loaded later in
            // this call are not in it.
            IEnumerable<Material> materials = GetMaterialList(doc);
            List<string> materialToAdd = new List<string>();

            foreach (RevitElementLayer revitLayer in revitElement.LayerList)
            {
                //check if the elements material is null
                if(revitLayer.Material != null)
                {
                    string customMaterial = materialReplacements.TryGetValue(revitLayer.Material, out string valueName) ? valueName : null;
                    // A replacement is used only if a material of that name is already in the
                    // project; replacement names are never loaded from the master file. Otherwise
                    // the original name is queued when the project lacks it.
                    if (!string.IsNullOrWhiteSpace(customMaterial) && materials.Any(m => m.Name == customMaterial))
                        revitLayer.Material = customMaterial;
                    else if (materials.FirstOrDefault(m => m.Name == revitLayer.Material) == null) // if the current material does not exist in the revit project
                        materialToAdd.Add(revitLayer.Material); // add it to the list of materials to load
                }
            }
            
            // check if materials to add are found
            if (materialToAdd.Count > 0)
                AddMaterialsToProject(doc, materialToAdd);
        }

        /// <summary>
        /// This Function takes a list of materials and adds them all to a revit project
        /// </summary>
        /// <param name="projectDoc"></param>
        /// <param name="materialToAdd"></param>
        private static void AddMaterialsToProject(Document projectDoc, List<string> materialToAdd)
        {
            try
            {
                new RevitBaseWorker().CreateTemporaryMasterMaterial();
            }
            catch (System.IO.IOException ioEx)
            {
                throw new System.IO.IOException("Problem with user write Permissions in folder " + variables.TempFolderPath + ".\\n" + ioEx.Message, ioEx);
            }

            // Open the build document, which contains all of the build-specific materials
            Document masterMaterials = variables.uiapp.Application.OpenDocumentFile(variables.TempRevitMaterialPath);

            IEnumerable<Material> elements = GetMaterialList(masterMaterials);

            ICollection<ElementId> materialIdsToDelete = new List<ElementId>();

            // populate a material list of ones to delete
            foreach (Material element in elements)
            {
                // Only exact, case-sensitive names in the list survive. Requested names absent
                // from the master file are not loaded, and unlike the single-material path they
                // are not recorded in Command.noMaterialList.
                if (!materialToAdd.Contains(element.Name))
                    materialIdsToDelete.Add(element.Id);
            }

            try
            {                
                // delete all the other materials we don't need
                Transaction elementDeleteTransaction = new Transaction(masterMaterials, "Deleting materials");

                elementDeleteTransaction.Start();
                masterMaterials.Delete(materialIdsToDelete);
                elementDeleteTransaction.Commit();

                // This runs only after the unwanted materials are deleted and that transaction is
                // committed. The assets of deleted materials are then no longer referenced and get
                // purged. The purge also starts its own transaction, which needs no other
                // transaction open on the same document.
                PurgeMaterialAssetsNotInUse(masterMaterials);

                masterMaterials.Save();
            }
            catch(Exception ex)
            {
                // Error occured, the the family will need to be updated or replaced
                return;
            }
            finally
            {
                // The document is closed on every path before the project load below.
                masterMaterials.Close();
            }

            Family materialFamily = null;
            // Loading the saved file brings only the remaining materials into the project.
            RevitWorkManager.InTransaction(variables.doc, "Batch Creating Materials", doc => doc.LoadFamily(variables.TempRevitMaterialPath, out materialFamily));
            // Deleting the family right after loading it leaves its materials in the project. The
            // material lookups that follow rely on that.
            RevitWorkManager.InTransaction(variables.doc, "Batch Creating Materials", doc => doc.Delete(materialFamily.Id));

            new RevitBaseWorker().CleanupTempFiles();
        }
        #endregion
    }
}
