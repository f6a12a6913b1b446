using System;
using System.IO;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// A data structure to hold information about a directory entry (file or directory). Contains file/dir attributes and names. 
    /// It also may contain a reference to unknown MetaData item.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class DirItem {
        // Runtime construction.
        public DirItem (DirectoryInfo d)
        {
            // A top-level dir has no parent, so its root stands in as the parent.
            ItemRoot = d.Root.FullName;
            ItemParent = (d.Parent != null) ? d.Parent.FullName : ItemRoot;
            Init (d);

        }

        public DirItem (FileInfo f)
        {
            // A FileInfo without a directory falls back to its own full path for root and parent.
            ItemRoot = f.Directory != null ? f.Directory.Root.FullName : f.FullName;
            ItemParent = f.Directory != null ? f.Directory.FullName : f.FullName;
            Init (f);
        }

        // For serializing.
        public DirItem ()
        {
        }

        /// <summary>
        /// ItemRoot must be set before this call, since BrowseLimit copies it here.
        /// </summary>
        void Init (FileSystemInfo fsInfo)
        {
            Attributes = fsInfo.Attributes;
            ItemName = fsInfo.Name;
            ItemNameWithoutExtension = Path.GetFileNameWithoutExtension (fsInfo.FullName);
            ItemFullPath = fsInfo.FullName;
            UIPath = fsInfo.FullName;
            ModificationTime = fsInfo.LastWriteTime;
            BrowseLimit = ItemRoot;
            // Every runtime item gets an empty metadata object, so ItemNotes does not fail on it;
            // items built by the parameterless constructor start with null metadata.
            ItemMetaData = new FileMetadata();
        }

        /// <summary>
        /// Tells if this is a directory.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public bool IsDirectoryType {
            get {
                // Bit test on the Directory flag; other attribute bits do not affect the result.
                return ((Attributes & FileAttributes.Directory) > 0);
            }
        }

        #region Properties - default
        [ProtoMember (1)] [DataMember] public FileAttributes Attributes { get; set; }
        [ProtoMember (2)] [DataMember] public string ItemName { get; set; }
        [ProtoMember (3)] [DataMember] public string ItemNameWithoutExtension { get; set; }
        [ProtoMember (4)] [DataMember] public string UIName { get; set; }
        [ProtoMember (5)] [DataMember] public string ItemFullPath { get; set; }
        [ProtoMember (6)] [DataMember] public string UIPath { get; set; }
        [ProtoMember (7)] [DataMember] public string UIDriveName { get; set; }
        [ProtoMember (8)] [DataMember] public string ItemRoot { get; set; }
        [ProtoMember (9)] [DataMember] public string ItemParent { get; set; }
        
        public string ItemNotes {
            // Notes live only in the metadata, so this property throws if ItemMetaData is null.
            get { return ItemMetaData.Notes; }
            set { ItemMetaData.Notes = value; }
        }
        
        [ProtoMember (11)] [DataMember] public FileMetadata ItemMetaData { get; set; }
        /// <summary>
        /// Private setter; outside code changes this only through UpdateBrowseLimit.
        /// </summary>
        [ProtoMember (12)] [DataMember] public string BrowseLimit { get; private set; }
        [ProtoMember (13)] [DataMember] public DateTime ModificationTime { get; set; }
        [ProtoMember (14)] [DataMember] public string FileExtension { get; set; }
        [ProtoMember (15)] [DataMember] public bool IsServerHighlighted { get; set; }
        #endregion

        // ReSharper restore UnusedAutoPropertyAccessor.Global

        public void UpdateBrowseLimit (string limit)
        {
            // Development: a DirItem can't know what the browse dir is, so I need to change the limit here.
            // Ideally, when the client creates a list of Drives, each DirItem would know the basePath.
            // But then I also create DirItems in BrowserManager, so the basePath would have to be passed in.
            try {
                BrowseLimit = limit;
                // Keeps the path from the last backslash of the limit on and puts the drive name
                // before it. For example, limit C:\Data and path C:\Data\Show\a.txt give the drive
                // name followed by \Data\Show\a.txt.
                UIPath = UIDriveName + ItemFullPath.Substring (BrowseLimit.LastIndexOf ('\\'));
            }
            catch (ArgumentOutOfRangeException) {
                // If the path is shorter than that index, or the limit has no backslash (index
                // -1), the full path is shown instead.
                UIPath = ItemFullPath;
            }
        }

        public override string ToString ()
        {
            return string.Format ("path={0} name={1} root={2} isdir={3} parent={4} UIpath={5}", ItemFullPath, ItemName, ItemRoot, IsDirectoryType, ItemParent, UIPath);
        }
    }

}
