/*
 * Manages the folder tree that groups walls and ceilings. It loads the folders from the database
 * into a global and saves them back, and creates, renames, copies, pastes and deletes folders by
 * Guid. It also adds or removes walls by model and exports or imports the folders as XML.
 */
using System;

namespace Obvivel.Gui.Services
{
    public interface IFolderService
    {
        void GetFoldersFromDbAndSetToGlobal();

        void SaveFoldersToDb();

        void CreateNewFolder(Guid? asChildOfFolderGuid = null);

        void RenameFolder(Guid folderGuid, string renameTo);

        void DeleteFolder(Guid folderGuid);

        void AddWallToFolder(Guid folderGuid, string model, bool isCeiling);

        void DeleteWallFromFolder(Guid folderGuid, string model, bool isCeiling);

        void CopyFolder(Guid folderGuid);

        void PasteFolder(Guid? folderToPasteToGuid = null);

        void DeleteAllFolders();

        string GetFoldersXmlForExport();

        void ImportFolders(string importXml);
    }
}
