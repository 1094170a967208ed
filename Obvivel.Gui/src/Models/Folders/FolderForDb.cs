/*
 * A flat folder record for DataContract serialization. Children are referenced by Guid rather than
 * nested, so each stored folder names its subfolders by id. IsRootFolder marks the folders at the
 * top of a tree.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace Obvivel.Gui.Models.Folders
{
    [DataContract]
    public class FolderForDb
    {
        /// <summary>
        /// This constructor is required for serialization
        /// </summary>
        public FolderForDb() { }
        public FolderForDb(Guid id, string name, bool isRootFolder, IList<Guid> subFolders, IList<string> walls, IList<string> ceilings)
        {
            Id = id;
            Name = name;
            IsRootFolder = isRootFolder;
            SubFolders = subFolders;
            Walls = walls;
            Ceilings = ceilings;
        }

        /// <summary>
        /// DataContract serializes only members marked DataMember, and all six properties here are
        /// marked. An unmarked property added later would be left out of stored data.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool IsRootFolder { get; set; }
        [DataMember]
        public IList<Guid> SubFolders { get; set; }
        [DataMember]
        public IList<string> Walls { get; set; }
        [DataMember]
        public IList<string> Ceilings { get; set; }
    }
}
