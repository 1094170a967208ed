/*
 * Keeps a tree of named folders in the shared dictionary Globals.Folders, keyed by folder id, and
 * mirrors it to a JSON file at DirectoryHelper.UserFolderDbPath. Each folder holds lists of wall
 * and ceiling model strings. GetFoldersFromDbAndSetToGlobal must run first, because the other
 * methods index that dictionary. Folders have no parent links: IsRootFolder marks top-level ones,
 * and SubFolders lists child ids that walks look up in the dictionary. Paste and XML import both
 * go through DuplicateFolders, which gives each copy a fresh id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Obvivel.Gui.Models.Folders;
using Obvivel.Gui.Utilities;

namespace Obvivel.Gui.Services
{
    public class FolderService: IFolderService
    {
        /// <summary>
        /// Set by CopyFolder and read by PasteFolder. It lives in this instance, so copy and paste
        /// must use the same FolderService.
        /// </summary>
        private FolderForDb _copiedFolder;

        public void GetFoldersFromDbAndSetToGlobal()
        {
            // On first run the file is created holding one root "Example Folder", then read back
            // like any other file.
            if (!File.Exists(DirectoryHelper.UserFolderDbPath))
            {
                CreateAndSaveInitialFolder();
            }

            Globals.Folders = JsonHelper.DeserializeObjectFromJsonFile<IList<FolderForDb>>(DirectoryHelper.UserFolderDbPath)
                .ToDictionary(x => x.Id, x => x);
        }

        public void SaveFoldersToDb()
        {
            string json = JsonHelper.SerializeObject(Globals.Folders.Values.ToList());
            FileInfo fi = new FileInfo(DirectoryHelper.UserFolderDbPath);

            fi.Directory.Create();
            File.WriteAllText(fi.FullName, json);
        }

        public void CreateNewFolder(Guid? asChildOfFolderGuid = null)
        {
            var guid = Guid.NewGuid();
            // A null or Guid.Empty parent means a top-level folder. Any other id must already be a
            // key, or the lookup below throws KeyNotFoundException.
            var isRootFolder = asChildOfFolderGuid == null || asChildOfFolderGuid.Value == Guid.Empty;
            Globals.Folders.Add(guid, new FolderForDb(guid, "New Folder", isRootFolder, new List<Guid>(), new List<string>(), new List<string>()));

            if (!isRootFolder)
            {
                var parentFolder = Globals.Folders[asChildOfFolderGuid.Value];
                if (parentFolder.SubFolders == null)
                {
                    parentFolder.SubFolders = new List<Guid>();
                }

                parentFolder.SubFolders.Add(guid);
            }
            SaveFoldersToDb();
        }

        public void RenameFolder(Guid folderGuid, string renameTo)
        {
            Globals.Folders[folderGuid].Name = renameTo;
            SaveFoldersToDb();
        }

        public void DeleteFolder(Guid folderGuid)
        {
            // Example: deleting A, whose child B has child C, collects [A, B, C] and removes all
            // three keys. Then A's id is stripped from the SubFolders of any remaining folder.
            var guidsToDelete = new List<Guid>() {folderGuid};
            IList<FolderForDb> childrenList = new List<FolderForDb>();
            GetAllDescendants(Globals.Folders[folderGuid], childrenList);
            var guidsOfAllDescendants = childrenList.Select(x => x.Id);
            guidsToDelete.AddRange(guidsOfAllDescendants);

            foreach (var guidToDelete in guidsToDelete)
            {
                Globals.Folders.Remove(guidToDelete);
            }

            RemoveGuidFromAllFolders(folderGuid);
            SaveFoldersToDb();
        }

        public void AddWallToFolder(Guid folderGuid, string model, bool isCeiling)
        {
            var typesList =  isCeiling ? Globals.Folders[folderGuid].Ceilings : Globals.Folders[folderGuid].Walls;
            if (typesList == null)
            {
                // The assignment expression stores the new list on the folder and returns it, so
                // typesList is the list the folder now holds.
                typesList = isCeiling ? Globals.Folders[folderGuid].Ceilings = new List<string>() : Globals.Folders[folderGuid].Walls = new List<string>();
            }

            if (typesList.Contains(model))
                return;

            typesList.Add(model);

            SaveFoldersToDb();
        }

        public void DeleteWallFromFolder(Guid folderGuid, string model, bool isCeiling)
        {
            var typesList = isCeiling ? Globals.Folders[folderGuid].Ceilings : Globals.Folders[folderGuid].Walls;
            if (!typesList.Contains(model))
                return;

            typesList.Remove(model);

            SaveFoldersToDb();
        }

        public void CopyFolder(Guid folderGuid)
        {
            // Keeps a reference, not a snapshot. A paste copies the folder as it is at paste time,
            // including later renames or added walls; a folder deleted since is not pasted.
            _copiedFolder = Globals.Folders[folderGuid];
        }

        public void PasteFolder(Guid? folderToPasteToGuid = null)
        {
            if (_copiedFolder == null || !Globals.Folders.ContainsKey(_copiedFolder.Id))
                return;

            // The copied folder goes first because DuplicateFolders treats index 0 as the top of
            // the pasted subtree. The recursive walk then appends its descendants after it.
            var foldersToDuplicate = new List<FolderForDb>();
            foldersToDuplicate.Add(_copiedFolder);
            GetAllDescendants(_copiedFolder, foldersToDuplicate);

            DuplicateFolders(foldersToDuplicate, folderToPasteToGuid);
        }

        public void DeleteAllFolders()
        {
            // The saved file then holds an empty list. Since the file still exists, the next load
            // does not recreate the example folder.
            Globals.Folders = new Dictionary<Guid, FolderForDb>();
            SaveFoldersToDb();
        }

        public string GetFoldersXmlForExport()
        {
            DataContractSerializer serializer = new DataContractSerializer(Globals.Folders.Values.ToList().GetType());

            StringBuilder sb = new StringBuilder();
            // The writer is disposed before sb is read, so its buffered output is flushed into the
            // builder.
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                serializer.WriteObject(writer, Globals.Folders.Values.ToList());
            }

            return sb.ToString();
        }

        public void ImportFolders(string importXml)
        {
            DataContractSerializer serializer = new DataContractSerializer(Globals.Folders.Values.ToList().GetType());
            List<FolderForDb> foldersToImport;

            using (XmlReader reader = XmlReader.Create(new StringReader(importXml)))
            {
                foldersToImport = (List<FolderForDb>)serializer.ReadObject(reader);
            }

            if (foldersToImport != null && foldersToImport.Any())
            {
                // Imported folders get fresh ids and keep their own IsRootFolder flags instead of
                // being attached under a parent. Importing the same XML twice therefore adds two
                // separate copies.
                DuplicateFolders(foldersToImport, useGivenRootFolderStatus: true);
            }
        }

        /// <summary>
        /// Walks depth-first, parent before children. For A with children B (which has child C) and
        /// D, the list grows by B, C, D. Every child id must be a dictionary key.
        /// </summary>
        private void GetAllDescendants(FolderForDb folder, IList<FolderForDb> childrenListToReturn)
        {
            if (folder.SubFolders == null || !folder.SubFolders.Any())
                return;

            foreach (var subFolderGuid in folder.SubFolders)
            {
                var subFolder = Globals.Folders[subFolderGuid];
                childrenListToReturn.Add(subFolder);
                GetAllDescendants(subFolder, childrenListToReturn);
            }
        }

        private void RemoveGuidFromAllFolders(Guid folderGuidToRemove)
        {
            var foldersContainingGuid = Globals.Folders.Values.Where(x => x.SubFolders != null && x.SubFolders.Contains(folderGuidToRemove));

            foreach (var folderContainingGuid in foldersContainingGuid)
            {
                folderContainingGuid.SubFolders.Remove(folderGuidToRemove);
            }
        }

        private void DuplicateFolders(List<FolderForDb> foldersToDuplicate, Guid? folderToPasteToGuid = null, bool useGivenRootFolderStatus = false)
        {
            // Cloning with copied lists means remapping ids below never alters the source folders,
            // which for a paste are still live in the dictionary. SubFolders, Walls and Ceilings
            // must be non-null here.
            var foldersCloned = foldersToDuplicate.ConvertAll(x => new FolderForDb(x.Id, x.Name, x.IsRootFolder, x.SubFolders.ToList(), x.Walls.ToList(), x.Ceilings.ToList()));

            // Maps each old id to a new one; duplicate ids in the input make ToDictionary throw.
            // Example: copying A (id a) with child B (id b) gives {a→a2, b→b2}. The clone of A
            // becomes a2 with SubFolders [b2], and the clone of B becomes b2. Every SubFolders
            // entry must be among the copied folders, or the lookup throws.
            var guidDictionary = foldersToDuplicate.Select(x => x.Id).ToDictionary(x => x, x => Guid.NewGuid());

            for (int i = 0; i < foldersToDuplicate.Count(); i++)
            {
                var folderCloned = foldersCloned[i];
                folderCloned.Id = guidDictionary[folderCloned.Id];

                var updatedSubFolders = folderCloned.SubFolders.Select(x => guidDictionary[x]).ToList();
                folderCloned.SubFolders = updatedSubFolders;

                // Only the first folder, the top of a pasted subtree, is placed: as a root when no
                // target is given, otherwise appended to the target's SubFolders. Descendants keep
                // their IsRootFolder value. Imports skip this step entirely.
                if (i == 0 && !useGivenRootFolderStatus)
                {
                    if (!folderToPasteToGuid.HasValue || folderToPasteToGuid.Value == Guid.Empty)
                    {
                        folderCloned.IsRootFolder = true;
                    }
                    else
                    {
                        folderCloned.IsRootFolder = false;
                        Globals.Folders[folderToPasteToGuid.Value].SubFolders.Add(folderCloned.Id);
                    }
                }

                Globals.Folders.Add(folderCloned.Id, folderCloned);
            }

            SaveFoldersToDb();
        }

        private void CreateAndSaveInitialFolder()
        {
            var guid = Guid.NewGuid();
            Globals.Folders = new Dictionary<Guid, FolderForDb> { { guid, new FolderForDb(guid, "Example Folder", true, new List<Guid>(), new List<string>(), new List<string>()) } };
            SaveFoldersToDb();
        }
    }
}
