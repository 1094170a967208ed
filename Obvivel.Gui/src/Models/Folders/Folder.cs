/*
 * One node of an in-memory folder tree that nests its child Folder objects directly. The
 * constructor stores the given list references without copying them or checking for null.
 */
using System;
using System.Collections.Generic;

namespace Obvivel.Gui.Models.Folders
{
    public class Folder
    {
        public Folder(Guid id, string name, IList<Folder> subFolders, IList<string> walls, IList<string> ceilings)
        {
            Id = id;
            Name = name;
            SubFolders = subFolders;
            Walls = walls;
            Ceilings = ceilings;
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public IList<Folder> SubFolders { get; set; }
        public IList<string> Walls { get; set; }
        public IList<string> Ceilings { get; set; }
    }
}
