using System.Collections.Generic;
using System.Linq;

namespace Obvivel.Gui.Models.Folders
{
    public static class FolderExtensions
    {
        /// <summary>
        /// The folder itself, then every folder below it, depth first. Null SubFolders means no
        /// children.
        /// </summary>
        public static IEnumerable<Folder> Descendants(this Folder folder)
        {
            yield return folder;
            foreach (var descendant in (folder.SubFolders ?? Enumerable.Empty<Folder>()).SelectMany(Descendants))
            {
                yield return descendant;
            }
        }
    }
}
