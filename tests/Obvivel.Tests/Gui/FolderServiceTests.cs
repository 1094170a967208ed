/*
 * Exercises the folder service against the user folder store, with Globals.Folders as the
 * in-memory map of folders by id. Helpers create a folder and find its new id, or reload
 * everything from storage so that asserts check what was saved. The tests cover renaming, adding
 * and removing walls and ceilings, cascading deletes, copy and paste as new trees, and export and
 * import through XML.
 */
using System;
using System.Linq;
using Obvivel.Gui.Models.Folders;
using Obvivel.Gui.Services;
using Obvivel.Gui.Utilities;
using Xunit;

namespace Obvivel.Tests.Gui
{
	public class FolderServiceTests
	{
		private readonly FolderService _service = new FolderService();
		/// <summary>
		/// The id of the one folder present in the shipped data.
		/// </summary>
		private readonly Guid _example;

		public FolderServiceTests()
		{
			GuiData.Init();
			_service.GetFoldersFromDbAndSetToGlobal();
			_example = Globals.Folders.Keys.Single();
		}

		/// <summary>
		/// The new id is found as the one key that was not there before; Single fails unless
		/// exactly one folder was added.
		/// </summary>
		private Guid NewFolder(Guid? parent = null)
		{
			var before = Globals.Folders.Keys.ToList();
			_service.CreateNewFolder(parent);
			return Globals.Folders.Keys.Except(before).Single();
		}

		/// <summary>
		/// Reloads from storage first, so the folder returned is what was saved, not what is held
		/// in memory.
		/// </summary>
		private FolderForDb Reloaded(Guid id)
		{
			_service.GetFoldersFromDbAndSetToGlobal();
			return Globals.Folders[id];
		}

		[Fact]
		public void FoldersAndTheirWallsAreKeptInTheUserFile()
		{
			Assert.Equal("Example Folder", Globals.Folders[_example].Name);
			var sub = NewFolder(_example);
			_service.RenameFolder(sub, "Level 1");
			_service.AddWallToFolder(sub, "OBV-IW-01", false);
			// Adding the same wall twice still leaves it listed once.
			_service.AddWallToFolder(sub, "OBV-IW-01", false);
			_service.AddWallToFolder(sub, "OBV-IW-02", false);
			// The true flag puts the model in the ceilings list instead of the walls list.
			_service.AddWallToFolder(sub, "OBV-CL-01", true);
			_service.DeleteWallFromFolder(sub, "OBV-IW-02", false);

			var saved = Reloaded(sub);
			Assert.Equal("Level 1", saved.Name);
			Assert.False(saved.IsRootFolder);
			Assert.Equal(new[] { "OBV-IW-01" }, saved.Walls);
			Assert.Equal(new[] { "OBV-CL-01" }, saved.Ceilings);
			Assert.Equal(new[] { sub }, Reloaded(_example).SubFolders);
		}

		[Fact]
		public void DeletingAFolderTakesItsSubFoldersAndItsLinkInTheParent()
		{
			var sub = NewFolder(_example);
			var subSub = NewFolder(sub);

			// Deleting sub also removes subSub below it and the link to sub in _example.
			_service.DeleteFolder(sub);

			Assert.Equal(new[] { _example }, Globals.Folders.Keys);
			Assert.Empty(Reloaded(_example).SubFolders);
			Assert.DoesNotContain(subSub, Globals.Folders.Keys);
		}

		[Fact]
		public void APastedFolderIsANewCopyOfItsTreeUnderTheTarget()
		{
			var source = NewFolder();
			var child = NewFolder(source);
			_service.AddWallToFolder(child, "OBV-EW-01", false);

			// Paste builds new ids for the copied folder and its child; the source tree keeps its
			// own.
			_service.CopyFolder(source);
			_service.PasteFolder(_example);

			var copy = Globals.Folders[_example].SubFolders.Single();
			Assert.NotEqual(source, copy);
			Assert.False(Globals.Folders[copy].IsRootFolder);
			var childCopy = Globals.Folders[copy].SubFolders.Single();
			Assert.NotEqual(child, childCopy);
			Assert.Equal(new[] { "OBV-EW-01" }, Reloaded(childCopy).Walls);
			Assert.Equal(new[] { child }, Globals.Folders[source].SubFolders);

			// A folder deleted after it was copied is not pasted.
			_service.DeleteFolder(source);
			var left = Globals.Folders.Keys.ToList();
			_service.PasteFolder(_example);
			Assert.Equal(left, Globals.Folders.Keys);
		}

		[Fact]
		public void ExportedXmlImportsAsCopiesAfterDeletingAll()
		{
			var sub = NewFolder(_example);
			_service.AddWallToFolder(sub, "OBV-IW-01", false);
			var xml = _service.GetFoldersXmlForExport();

			_service.DeleteAllFolders();
			Assert.Empty(Globals.Folders);
			// Imported folders get new ids, so the root differs from the deleted one while keeping
			// its name.
			_service.ImportFolders(xml);

			var root = Globals.Folders.Values.Single(f => f.IsRootFolder);
			Assert.NotEqual(_example, root.Id);
			Assert.Equal("Example Folder", root.Name);
			var importedSub = Reloaded(root.SubFolders.Single());
			Assert.Equal(new[] { "OBV-IW-01" }, importedSub.Walls);
		}
	}
}
