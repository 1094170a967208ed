using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;       // 获取UIDocument，UIApplication

using Obvivel.Revit2017.Worker;
using Obvivel.Revit2017.Worker.ReadDB;

namespace Obvivel.Revit2017
{

    /// <summary>
    /// Manual mode: each helper below opens and commits its own transactions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        // 全局变量
        public static List<Material> docMaterialsList = new List<Material>();
        public static List<string> noMaterialList = new List<string>();

        // 作用：建立公共变量或参数(类)包，使所有类或函数能访问使用。
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Only fills the shared static variables and does nothing else.
            variables.uiapp = commandData.Application;   //Revit窗口
            variables.uidoc = variables.uiapp.ActiveUIDocument; //Revit当前视图
            variables.app = variables.uiapp.Application;       //Revit应用程序
            variables.doc = variables.uidoc.Document;           //Revit当前项目文件

            return Result.Succeeded;
        }


        /// <summary>
        /// Requests placement of the given ceiling type in the project
        /// </summary>
        /// <param name="uiapp"></param>
        /// <param name="uidoc"></param>
        /// <param name="doc"></param>
        /// <param name="newCeilingType"></param>
        public static void DrawCeilingInProject
            (UIApplication uiapp, UIDocument uidoc, Document doc, CeilingType newCeilingType)
        {
            if (newCeilingType != null)
            {
                // The request is queued and runs after the current API call returns, so the user
                // places the element interactively.
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(newCeilingType);
            }
        }

        // Draw Wall
        public static void DrawWallInProject
            (UIApplication uiapp, UIDocument uidoc, Document doc, WallType wt)
        {
            if (wt != null)
            {
                uiapp.ActiveUIDocument.PostRequestForElementTypePlacement(wt);
            }     
        }

        /// <summary>
        /// Returns the wall type named after the element's family type name, creating it
        /// from the first basic wall type that can be duplicated when it doesn't exist yet
        /// </summary>
        /// <param name="uiapp"></param>
        /// <param name="uidoc"></param>
        /// <param name="doc"></param>
        /// <param name="revitElement"></param>
        /// <param name="materialReplacements"></param>
        public static WallType CreateRevitWallType(UIApplication uiapp, UIDocument uidoc, Document doc, Worker.ReadDB.Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            // The static variables are overwritten on every call, so other readers see the last
            // document handled.
            variables.uiapp = uiapp;   //Revit窗口
            variables.uidoc = variables.uiapp.ActiveUIDocument; //Revit当前视图
            variables.app = variables.uiapp.Application;       //Revit应用程序
            variables.doc = variables.uidoc.Document;           //Revit当前项目文件

            List<int> matInd = new List<int>();

            WallType wallType = null;

            // An existing type with the same name is returned unchanged, so a repeated request
            // does not rebuild its layers or parameters.
            WallType existingWallType = RevitWorkerElements.GetWallByName(doc, revitElement.RevitFamilyTypeName);
            if (existingWallType != null)
            {
                return existingWallType;
            }

            WallType wallTypeToDuplicate = null;

            WallType duplicatedWallType = null;

            // Candidates are tried in order until one accepts the layers. A rejected candidate's
            // duplicate is deleted, which frees the name for the next attempt. The result is null
            // when every candidate fails.
            foreach (WallType wt in RevitWorkerElements.GetBasicWallTypeToDuplicate(doc))
            {
                if (wt != null)
                {
                    wallTypeToDuplicate = wt;
                    if (NewRevitWallType(doc, revitElement, materialReplacements, wallTypeToDuplicate, out duplicatedWallType))
                    {
                        wallType = duplicatedWallType;
                        break;
                    }
                }
            }

            return wallType;
        }

        /// <summary>
        /// Works in two phases: parameters are set in one committed transaction, then layers in a
        /// second. Returns false and deletes the new type when the compound structure is rejected.
        /// A failure in the first phase rolls the duplicate back and is passed on, and a failure
        /// while building the layers deletes the new type and is passed on. The user's shared
        /// parameter file is put back on every one of these paths.
        /// </summary>
        private static bool NewRevitWallType(Document doc, Worker.ReadDB.Program.RevitElement revitElement, IDictionary<string, string> materialReplacements, WallType wallTypeToDuplicate, out WallType newWallType)
        {
            using (Transaction t = new Transaction(doc, "Creating Wall"))
            {
                t.Start();

                variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename; // save existing parameter file               
                // Duplication and parameter assignment run against the add-in's shared parameter
                // file. The previous path lives in a static field until it is restored after the
                // layers are set.
                doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;  // sets the app to use our own parameter file               
                try
                {
                    newWallType = wallTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as WallType;

                    // Clean up the parameters before we assign them.

                    RevitWorkerElements.BlankAllParameterValues(newWallType);    // SET TO NULL IS THE OTHR OPTION
               
                    RevitWorkerElements.AddParameters(doc, newWallType, revitElement);
                
                    RevitWorkerElements.AddParametersWalls(doc, newWallType, revitElement);

                    t.Commit();
                }
                catch (System.Exception)
                {
                    // A step that throws gives back the user's shared parameter file before the
                    // error is passed on; leaving the using block rolls the duplicate back.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                    throw;
                }
            }

            using (Transaction t = new Transaction(doc, "Adding Wall Layers"))
            {
                // These two calls run before this transaction starts.
                CompoundStructure wallCompoundStructure;
                try
                {
                    RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);
            
                    wallCompoundStructure = RevitWorkerElements.CreateWallLayers(doc, revitElement, newWallType);
                }
                catch (System.Exception)
                {
                    // A failure here also puts back the user's file and deletes the type from the
                    // first phase before it is passed on.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

                    using (Transaction cleanupTrans = new Transaction(doc, "Clean up Wall Type"))
                    {
                        cleanupTrans.Start();
                        doc.Delete(newWallType.Id);
                        cleanupTrans.Commit();
                    }
                    throw;
                }
                                              
            t.Start();

                try
                {
                    newWallType.SetCompoundStructure(wallCompoundStructure);

                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

                    t.Commit();
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);

                    // The uncommitted layer transaction is rolled back. A separate transaction
                    // then deletes the type that the first phase already committed.
                    t.Dispose(); // abort transaction, but still do a cleanup
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

                    using (Transaction cleanupTrans = new Transaction(doc, "Clean up Wall Type"))
                    {
                        cleanupTrans.Start();
                        doc.Delete(newWallType.Id);
                        cleanupTrans.Commit();
                    }
                    
                    newWallType = null;
                    return false;
                }
            
            }         
            return true;
        }

        /// <summary>
        /// Only one base type is tried, and null is returned when none exists. As for walls, a
        /// rejected compound structure is rolled back, the new type is deleted and null is
        /// returned; a failure while building the layers also deletes the new type and is passed
        /// on.
        /// </summary>
        public static CeilingType CreateRevitCeilingType(UIApplication uiapp, UIDocument uidoc, Document doc, Worker.ReadDB.Program.RevitElement revitElement, IDictionary<string, string> materialReplacements)
        {
            variables.uiapp = uiapp;   //Revit窗口
            variables.uidoc = variables.uiapp.ActiveUIDocument; //Revit当前视图
            variables.app = variables.uiapp.Application;       //Revit应用程序
            variables.doc = variables.uidoc.Document;           //Revit当前项目文件

            CeilingType ceilingType = RevitWorkerElements.GetCeilingByName(doc, revitElement.RevitFamilyTypeName);
            if (ceilingType != null) return ceilingType;
            
            CeilingType ceilingTypeToDuplicate = RevitWorkerElements.GetBasicCeilingTypeToDuplicate(doc);

            if (ceilingTypeToDuplicate != null)
            {
                using (Transaction t = new Transaction(doc, "Create Ceiling"))
                {
                    t.Start();

                    variables.existingSharedParameterFilePath = doc.Application.SharedParametersFilename; // save existing parameter file               
                    doc.Application.SharedParametersFilename = variables.ObvivelSharedParameterFilePath;  // sets the app to use our own parameter file

                    try
                    {
                        ceilingType = ceilingTypeToDuplicate.Duplicate(revitElement.RevitFamilyTypeName) as CeilingType;
                    
                        // Clean up the parameters before we assign them.
                        RevitWorkerElements.BlankAllParameterValues(ceilingType);    // SET TO NULL IS THE OTHR OPTION
                        RevitWorkerElements.AddParameters(doc, ceilingType, revitElement);

                        RevitWorkerElements.AddParametersCeiling(doc, ceilingType, revitElement);

                        t.Commit();
                    }
                    catch (System.Exception)
                    {
                        // As for walls, the user's shared parameter file comes back before the
                        // error is passed on.
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;
                        throw;
                    }
                }
                
                using (Transaction t = new Transaction(doc, "Adding Ceiling Layers"))
                {
                    // Ceilings use the same layer-material routine as walls.
                    CompoundStructure ceilingCompoundStructure;
                    try
                    {
                        RevitWorkerElements.CreateWallLayerMaterials(doc, revitElement, materialReplacements);

                        ceilingCompoundStructure = RevitWorkerElements.CreateCeilingLayers(doc, revitElement, ceilingType);
                    }
                    catch (System.Exception)
                    {
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

                        using (Transaction cleanupTrans = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            cleanupTrans.Start();
                            doc.Delete(ceilingType.Id);
                            cleanupTrans.Commit();
                        }
                        throw;
                    }

                    t.Start();

                    try
                    {
                        ceilingType.SetCompoundStructure(ceilingCompoundStructure);
                    }
                    catch (System.Exception e)
                    {
                        System.Console.WriteLine(e);
                        t.Dispose();
                        doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

                        using (Transaction cleanupTrans = new Transaction(doc, "Clean up Ceiling Type"))
                        {
                            cleanupTrans.Start();
                            doc.Delete(ceilingType.Id);
                            cleanupTrans.Commit();
                        }
                        return null;
                    }

                    // Restored here once the layers are set. The catch above restores it before its
                    // clean-up.
                    doc.Application.SharedParametersFilename = variables.existingSharedParameterFilePath;

                    t.Commit();
                }                
            }
            
            return ceilingType;
        }
    }


    // 公共变量

    /// <summary>
    /// Class including all general properties used during the macro
    /// </summary>
    public static class variables
    {
        // 参数
        public static UIApplication uiapp;
        public static UIDocument uidoc;
        public static Autodesk.Revit.ApplicationServices.Application app;
        public static Document doc;

        public static string ResourcesPath
        {
            get
            {
                // On a typical Windows install this resolves to
                // C:\ProgramData\Autodesk\ApplicationPlugins\BIMWIZARD.bundle\Contents\Resources.
                return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Autodesk\ApplicationPlugins\BIMWIZARD.bundle\Contents\Resources"); 
            }
        }

        public static string ImagePath
        {
            get{return Path.Combine(ResourcesPath, @"Media\Images"); }
        }

        /// <summary>
        /// Static initializers run once when the type loads, so these paths are fixed at that
        /// point.
        /// </summary>
        public static string RevitFamilyDataPath = Path.Combine(ResourcesPath, "Obvivel Material Data.R2017.dat");
        public static string ObvivelSharedParameterFilePath = Path.Combine(ResourcesPath, "Obvivel_SharedParameterFile.txt");
        public static string existingSharedParameterFilePath = "";
        public static string AppName = "Obvivel BIM Wizard";
        public static string TempFolderPath = Path.Combine(Path.GetTempPath(), AppName);
        /// <summary>
        /// For example %TEMP%\Obvivel BIM Wizard\ObvivelMaterialData.rfa.
        /// </summary>
        public static string TempRevitMaterialPath = Path.Combine(TempFolderPath, "ObvivelMaterialData.rfa");
    }

   
}
