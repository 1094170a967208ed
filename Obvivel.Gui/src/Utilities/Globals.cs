using System;
using System.Collections.Generic;
using Obvivel.Gui.Models.Folders;

namespace Obvivel.Gui.Utilities
{
    /// <summary>
    /// Application-wide state. App sets the flavour and the material list at start-up, before the
    /// view models are built; FolderService owns Folders.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// The ArchiCAD version given on the command line (acv=), 0 when none was given.
        /// </summary>
        public static int ArchicadVersion { get; set; }

        /// <summary>
        /// False when Revit started the program (pid= on the command line), true otherwise.
        /// </summary>
        public static bool IsForArchicad { get; set; }

        /// <summary>
        /// The user's folders keyed by Id.
        /// </summary>
        public static Dictionary<Guid, FolderForDb> Folders { get; set; } = new Dictionary<Guid, FolderForDb>();

        /// <summary>
        /// Material filter name to the text looked for in a wall's Products.
        /// </summary>
        public static Dictionary<string, string> AvailableMaterials { get; set; } = new Dictionary<string, string>();
    }
}
