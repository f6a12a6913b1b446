using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    #region FileCmdAssignerArgs

    /// <summary>
    /// The ProtoMember numbers and DataMember names form the wire format shared with remote
    /// clients. Renumbering or reusing a tag breaks messages exchanged with clients built against
    /// the old numbers.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class FileCmdAssignerArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly FileCommand m_fileCommand;

        [ProtoMember(2)]
        [DataMember]
        private readonly List<string> m_firstArgument;

        [ProtoMember(3)]
        [DataMember]
        private readonly string m_secondArgument;

        [DataMember]
        [ProtoMember(4)]
        private readonly List<string> m_thirdArgument;

        [ProtoMember(5)]
        [DataMember]
        private readonly FileAttributes m_attributes;

        /// <summary>Initializes a new instance of the FileCmdAssignerArgs class.</summary>
        public FileCmdAssignerArgs(FileCommand cmd)
        {
            m_fileCommand = cmd;
        }

        /// <summary>Initializes a new instance of the FileCmdAssignerArgs class.</summary>
        public FileCmdAssignerArgs(FileCommand cmd, string firstArg)
        {
            m_fileCommand = cmd;
            m_firstArgument = new List<string> { firstArg };
        }

        /// <summary>Initializes a new instance of the FileCmdAssignerArgs class.</summary>
        public FileCmdAssignerArgs(FileCommand cmd, List<string> firstArg)
        {
            m_fileCommand = cmd;
            m_firstArgument = firstArg;
        }

        /// <summary>Initializes a new instance of the FileCmdAssignerArgs class.</summary>
        public FileCmdAssignerArgs(FileCommand cmd, List<string> firstArg, FileAttributes attributes)
        {
            m_fileCommand = cmd;
            m_firstArgument = firstArg;
            m_attributes = attributes;
        }

        /// <summary>Initializes a new instance of the FileCmdAssignerArgs class.</summary>
        public FileCmdAssignerArgs(FileCommand cmd, string firstArg, string secondArg)
        {
            m_fileCommand = cmd;
            m_firstArgument = new List<string> { firstArg };
            m_secondArgument = secondArg;
        }

        /// <summary>Initializes a new instance of the FileCmdAssignerArgs class.</summary>
        public FileCmdAssignerArgs(FileCommand cmd, List<string> firstArg, string secondArg)
        {
            m_fileCommand = cmd;
            m_firstArgument = firstArg;
            m_secondArgument = secondArg;
        }

        /// <summary>Initializes a new instance of the FileCmdAssignerArgs class.</summary>
        public FileCmdAssignerArgs(FileCommand cmd, List<string> firstArg, string secondArg, string thirdArg)
        {
            m_fileCommand = cmd;
            m_firstArgument = firstArg;
            m_secondArgument = secondArg;
            m_thirdArgument = new List<string> { thirdArg };
        }

        /// <summary>Initializes a new instance of the FileCmdAssignerArgs class.</summary>
        public FileCmdAssignerArgs(FileCommand cmd, List<string> firstArg, string secondArg, List<string> thirdArg)
        {
            m_fileCommand = cmd;
            m_firstArgument = firstArg;
            m_secondArgument = secondArg;
            m_thirdArgument = thirdArg;
        }

        /// <summary>
        /// The parameterless constructor is what protobuf-net uses for deserialization.
        /// DataContractSerializer does not run constructors, so these empty lists are not
        /// guaranteed on that path.
        /// </summary>
        public FileCmdAssignerArgs()
        {
            m_firstArgument = new List<string>();
            m_thirdArgument = new List<string>();
        }

        /// <summary>Gets the file command.</summary>
        public FileCommand FileCmd
        {
            get { return m_fileCommand; }
        }

        /// <summary>Gets the first argument.</summary>
        public List<string> FirstArgument
        {
            get { return m_firstArgument; }
        }

        /// <summary>Gets the second argument.</summary>
        public string SecondArgument
        {
            get { return m_secondArgument; }
        }

        /// <summary>Gets the third argument.</summary>
        public List<string> ThirdArgument
        {
            get { return m_thirdArgument; }
        }

        /// <summary>Gets the file attributes.</summary>
        public FileAttributes Attributes
        {
            get { return m_attributes; }
        }

        /// <summary>Gets or sets the browser pane type.</summary>
        [ProtoMember(6)]
        [DataMember]
        public BrowserPaneType PaneType { get; set; }

        /// <inheritdoc />
        public override string ToDisplayString()
        {
            // Either list may be null here and is then shown as empty. Only the parameterless constructor and the
            // list-taking constructors set them, and the (cmd) or (cmd, firstArg) constructors
            // leave m_thirdArgument null.
            return "Cmd= "
                          + m_fileCommand
                          + ": arg1="
                          + String.Join(",", (m_firstArgument ?? new List<string>()).ToArray())
                          + ": arg2="
                          + m_secondArgument
                          + ": arg3="
                          + String.Join(",", (m_thirdArgument ?? new List<string>()).ToArray());
        }
    }

    #endregion

    #region CsvFileMetadata

    [DataContract]
    [ProtoContract]
    public class CsvFileMetadata : FileMetadata
    {
        public CsvFileMetadata()
        {}

        [ProtoMember(1)]
        [DataMember]
        public string FullPath { get; set; }

        /// <summary>
        /// Gets the CSV data array.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public CsvDataArray CsvData { get; set; }

        [ProtoMember(3)]
        [DataMember]
        public string UserInfoStr { get; set; }

        /// <summary>
        /// This is only a null check. An array with zero columns still counts as valid.
        /// </summary>
        public bool DataValid
        {
            get { return CsvData != null; }
        }
    }

    #endregion

    #region DirItem

    [DataContract]
    [ProtoContract]
    public class DirItem
    {
        /// <summary>Initializes a new instance of the DirItem class for a directory</summary>
        public DirItem(DirectoryInfo d)
        {
            ItemRoot = d.Root.FullName;
            // A root directory has no parent, so its parent is reported as the root itself. This
            // stops navigation upward from going past the drive.
            ItemParent = d.Parent != null ? d.Parent.FullName : ItemRoot;
            Init(d);
        }

        /// <summary>Initializes a new instance of the DirItem class for a file.</summary>
        public DirItem(FileInfo f)
        {
            // When the file has no directory, both the root and the parent fall back to the file's
            // own full path.
            ItemRoot = f.Directory != null ? f.Directory.Root.FullName : f.FullName;
            ItemParent = f.Directory != null ? f.Directory.FullName : f.FullName;
            Init(f);
        }

        public DirItem()
        {}

        private void Init(FileSystemInfo fsInfo)
        {
            Attributes = fsInfo.Attributes;

            ItemName = fsInfo.Name;
            ItemNameWithoutExtension = Path.GetFileNameWithoutExtension(fsInfo.FullName);
            ItemFullPath = fsInfo.FullName;
            UIPath = fsInfo.FullName;
            ModificationTime = fsInfo.LastWriteTime;
            // The browse limit starts at the drive root. UpdateBrowseLimit can later narrow it.
            BrowseLimit = ItemRoot;
            // Every item built from the file system gets a metadata object, so ItemNotes works.
            // Items made with the parameterless constructor have none until one is assigned.
            ItemMetaData = new FileMetadata();
        }

        public bool IsDirectoryType
        {
            // This is a bit test, because Attributes can combine Directory with other flags such
            // as Hidden or ReadOnly.
            get { return (Attributes & FileAttributes.Directory) > 0; }
        }

        [ProtoMember(1)]
        [DataMember]
        public FileAttributes Attributes { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public string ItemName { get; set; }

        [ProtoMember(3)]
        [DataMember]
        public string ItemNameWithoutExtension { get; set; }

        [ProtoMember(4)]
        [DataMember]
        public string UIName { get; set; }

        [ProtoMember(5)]
        [DataMember]
        public string ItemFullPath { get; set; }

        [DataMember]
        [ProtoMember(6)]
        public string UIPath { get; set; }

        [DataMember]
        [ProtoMember(7)]
        public string UIDriveName { get; set; }

        [ProtoMember(8)]
        [DataMember]
        public string ItemRoot { get; set; }

        [DataMember]
        [ProtoMember(9)]
        public string ItemParent { get; set; }

        /// <summary>
        /// ItemNotes is not serialized itself; it travels inside ItemMetaData. It throws
        /// NullReferenceException when ItemMetaData is null.
        /// </summary>
        public String ItemNotes
        {
            get { return ItemMetaData.Notes; }
            set { ItemMetaData.Notes = value; }
        }

        [DataMember]
        [ProtoMember(11)]
        public FileMetadata ItemMetaData { get; set; }

        [DataMember]
        [ProtoMember(12)]
        public string BrowseLimit { get; private set; }

        [ProtoMember(13)]
        [DataMember]
        public DateTime ModificationTime { get; set; }

        [DataMember]
        [ProtoMember(14)]
        public string FileExtension { get; set; }

        [ProtoMember(15)]
        [DataMember]
        public bool IsServerHighlighted { get; set; }

        /// <summary>
        /// Updates the browse limit.
        /// </summary>
        /// <param name="limit"></param>
        public void UpdateBrowseLimit(string limit)
        {
            try
            {
                // The new limit is kept even if building the UI path fails below. A null limit
                // throws NullReferenceException, which is not caught.
                BrowseLimit = limit;
                // This maps the path into the client's view, starting from the last folder of the
                // limit. For example, limit "C:\Data\Projects" and path "C:\Data\Projects\a.csv"
                // give index 7, so UIPath becomes UIDriveName + "\Projects\a.csv".
                UIPath = UIDriveName + ItemFullPath.Substring(BrowseLimit.LastIndexOf('\\'));
            }
            catch (ArgumentOutOfRangeException)
            {
                // If the limit has no backslash, or the path is shorter than the limit's last
                // backslash index, Substring throws. The real full path is then shown instead.
                UIPath = ItemFullPath;
            }
        }

        public override string ToString()
        {
            return String.Format("path={0} name={1} root={2} isdir={3} parent={4} UIpath={5}",
                                 ItemFullPath,
                                 ItemName,
                                 ItemRoot,
                                 IsDirectoryType,
                                 ItemParent,
                                 UIPath);
        }
    }

    #endregion

    #region DriveItem

    [ProtoContract]
    [DataContract]
    public class DriveItem
    {
        [ProtoMember(1)]
        [DataMember]
        private DriveType m_type;

        [ProtoMember(2)]
        [DataMember]
        private bool m_isReady;

        [ProtoMember(3)]
        [DataMember]
        private string m_systemName;

        [DataMember]
        [ProtoMember(4)]
        private string m_volumeName;

        [DataMember]
        [ProtoMember(5)]
        private string m_userName;

        [DataMember]
        [ProtoMember(6)]
        private long m_availableFreeSpace;

        [DataMember]
        [ProtoMember(7)]
        private long m_totalFreeSpace;

        [ProtoMember(8)]
        [DataMember]
        private bool m_isSelected;

        public DriveItem()
        {}

        /// <summary>
        /// Initializes a new instance of the PRIRORA.NetworkTypes.DriveItem class.
        /// </summary>
        public DriveItem(DriveInfo d)
        {
            m_type = d.DriveType;
            m_isReady = d.IsReady;
            m_systemName = d.Name;
            // DriveInfo throws IOException for VolumeLabel and the space properties when the drive
            // is not ready, so they are read only for a ready drive.
            if (m_isReady)
            {
                m_volumeName = d.VolumeLabel;
                // AvailableFreeSpace takes per-user quotas into account, so it can be smaller than
                // TotalFreeSpace.
                m_availableFreeSpace = d.AvailableFreeSpace;
                m_totalFreeSpace = d.TotalFreeSpace;
            }
            // The user-facing name is the drive letter alone, so "C:\" becomes "C". An empty Name
            // throws IndexOutOfRangeException.
            m_userName = m_systemName[0].ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public DriveType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Gets or sets whether Ready.
        /// </summary>
        public bool IsReady
        {
            get { return m_isReady; }
            set { m_isReady = value; }
        }

        /// <summary>
        /// Gets or sets the system name.
        /// </summary>
        public string SystemName
        {
            get { return m_systemName; }
            set { m_systemName = value; }
        }

        /// <summary>
        /// Gets or sets the volume name.
        /// </summary>
        public string VolumeName
        {
            get { return m_volumeName; }
            set { m_volumeName = value; }
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }

        /// <summary>
        /// Gets or sets the available free spece.
        /// Note the actual size of this value may vary depending on the current free space allocation.
        /// </summary>
        public long AvailableFreeSpace
        {
            get { return m_availableFreeSpace; }
            set { m_availableFreeSpace = value; }
        }

        /// <summary>
        /// Gets or sets the total free space avaible.
        /// Note the actual size of this value may vary depending on the current free space allocation.
        /// </summary>
        public long TotalFreeSpace
        {
            get { return m_totalFreeSpace; }
            set { m_totalFreeSpace = value; }
        }

        /// <summary>
        /// Gets or sets whether selected.
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }
            set { m_isSelected = value; }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return String.Format("type:{0} name: {1} username: {2} selected: {3}",
                                 m_type,
                                 m_systemName,
                                 m_userName,
                                 m_isSelected);
        }
    }

    #endregion

    #region DriveSpaceInfoValueEventArgs

    [ProtoContract]
    [DataContract]
    public class DriveSpaceInfoValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the PRIRORA.NetworkTypes.DriveSpaceInfoValueEventArgs class.
        /// </summary>
        public DriveSpaceInfoValueEventArgs(List<DriveSpaceInfo> infos)
        {
            DriveSpaceInfos = infos;
        }

        public DriveSpaceInfoValueEventArgs()
        {
            // Deserializers using this constructor start from an empty list. The other constructor
            // keeps whatever list it is given, including null.
            DriveSpaceInfos = new List<DriveSpaceInfo>();
        }

        /// <summary>
        /// Gets the value associated with this command.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public List<DriveSpaceInfo> DriveSpaceInfos { get; private set; }

        /// <summary>
        /// Space information for a single drive.
        /// </summary>
        [ProtoContract]
        [DataContract]
        public class DriveSpaceInfo
        {
            public DriveSpaceInfo()
            {}

            [DataMember]
            [ProtoMember(1)]
            public string DriveName { get; set; }

            [ProtoMember(2)]
            [DataMember]
            public long DriveCapacity { get; set; }

            [DataMember]
            [ProtoMember(3)]
            public long DriveAvailableSpace { get; set; }
        }
    }

    #endregion

    #region FileNavigatorAssignerArgs

    /// <summary>
    /// ProtoInclude tags identify the derived type on the wire. They must stay stable and must not
    /// clash with this class's own member numbers, 1 to 8.
    /// </summary>
    [ProtoInclude(238, typeof(ProjectNavigatorAssignerArgs))]
    [ProtoInclude(239, typeof(PRIRORA.NetworkTypes.PatchRoutingArgs.PatchRoutingFileNavigatorAssignerArgs))]
    [ProtoContract]
    [ProtoInclude(100, typeof(PRIRORA.NetworkTypes.OfflineConfig.OfflineConfigBrowserEventArgs))]
    [DataContract]
    public class FileNavigatorAssignerArgs : ValueEventArgs
    {
        public FileNavigatorAssignerArgs()
        {
            LhsDirItems = new List<DirItem>();
            RhsDirItems = new List<DirItem>();
            AvailableLhsDrives = new List<DriveItem>();
            AvailableRhsDrives = new List<DriveItem>();
        }

        [DataMember]
        [ProtoMember(1)]
        public bool BrowserIsEnabled { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public DirItem LhsBrowseDir { get; set; }

        [ProtoMember(3)]
        [DataMember]
        public List<DirItem> LhsDirItems { get; set; }

        /// <summary>
        /// This member keeps its tag so that older peers that still send it can be read. Newer code
        /// marks highlighting per item through DirItem.IsServerHighlighted.
        /// </summary>
        [Obsolete("Superseded by IsServerHighlighted in DirItem.")]
        [ProtoMember(4)]
        [DataMember]
        public DirItem HighlightedLhsDirItem { get; set; }

        [ProtoMember(5)]
        [DataMember]
        public DirItem RhsBrowseDir { get; set; }

        [ProtoMember(6)]
        [DataMember]
        public List<DirItem> RhsDirItems { get; set; }

        [DataMember]
        [ProtoMember(7)]
        public List<DriveItem> AvailableLhsDrives { get; set; }

        [ProtoMember(8)]
        [DataMember]
        public List<DriveItem> AvailableRhsDrives { get; set; }

        public override string ToDisplayString()
        {
            // The display text is the short summary from ToString, not the full item listing that
            // Show prints.
            return ToString();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture,
                            "LhsDir={0},",
                            LhsBrowseDir != null ? LhsBrowseDir.ItemFullPath : "null");
            sb.AppendFormat(CultureInfo.InvariantCulture,
                            "RhstDir={0},",
                            RhsBrowseDir != null ? RhsBrowseDir.ItemFullPath : "null");
            sb.AppendFormat(CultureInfo.InvariantCulture, "UIEnabled={0} ", BrowserIsEnabled);
            return sb.ToString();
        }

        public void Show(string preamble)
        {
            Console.WriteLine("{0}Browser enabled: {1}", preamble, BrowserIsEnabled);
            Console.WriteLine("{0}Lhs Browse Dir: {1}", preamble, LhsBrowseDir);
            Console.WriteLine("{0}Lhs Dir Items:", preamble);
            if (LhsDirItems != null)
            {
                foreach (DirItem item in LhsDirItems)
                {
                    // An asterisk marks an item that the server has highlighted.
                    Console.WriteLine("  {0}{1} {2}", preamble, item, item.IsServerHighlighted ? "*" : "");
                }
            }
            else
            {
                Console.WriteLine("  {0}No items.", preamble);
            }

            Console.WriteLine("{0}Rhs Browse Dir: {1}", preamble, RhsBrowseDir);
            Console.WriteLine("{0}Rhs Dir Items:", preamble);
            if (RhsDirItems != null)
            {
                foreach (DirItem item in RhsDirItems)
                {
                    Console.WriteLine("  {0}{1} {2}", preamble, item, item.IsServerHighlighted ? "*" : "");
                }
            }
            else
            {
                Console.WriteLine("  {0}No items.", preamble);
            }
        }
    }

    #endregion

    #region HtmlFileMetadata

    [ProtoContract]
    [DataContract]
    public class HtmlFileMetadata : FileMetadata
    {
        public HtmlFileMetadata()
        {}

        [DataMember]
        [ProtoMember(1)]
        public string InfoStr { get; set; }
    }

    #endregion

    #region CsvDataArray

    /// <summary>
    /// Container used in CSV data transfer.
    /// </summary>
    /// <remarks>Given the restrictions in using complex nested types in marshalling these types are used to
    /// send table data to clients. They all utilise simple tyoes and container concepts.
    /// They also encapsulate Hash codes to help recognise difference in the data if compared.
    /// </remarks>
    [DataContract]
    [ProtoContract]
    public class CsvDataArray
    {
        [DataMemberAttribute]
        [ProtoMember(1)]
        [SuppressMessage("Microsoft.Usage",
            "CA2214:DoNotCallOverridableMethodsInConstructors",
            Justification = "DataMember serialization of this class mandates this")]
        int m_hashId;

        [DataMemberAttribute]
        [ProtoMember(2)]
        readonly List<ArrayContainer> m_rows = new List<ArrayContainer>();

        /// <summary>Initializes a new instance of the CsvDataArray class.</summary>
        public CsvDataArray(List<string[]> rowData)
        {
            // The column count must be known before any row is added, because AddRowData pads
            // shorter rows up to it. An empty rowData makes Max throw InvalidOperationException,
            // and a null row throws NullReferenceException here.
            NumColumns = rowData.Select(d => d.Length).Max();
            int id = 1;
            foreach (string[] array in rowData)
            {
                // Row hashes are weighted by their 1-based position, so swapping two rows changes
                // HashId. For example, rows with hashes h1 and h2 give 1*h1 + 2*h2. In an
                // unchecked context the sum wraps on overflow instead of throwing.
                m_hashId += id++ * AddRowData(array);
            }
        }

        /// <summary>Prevents a default instance of the CsvDataArray class from being created.</summary>
        CsvDataArray()
        {
            // This constructor is used by serializers. The list is created again here even though
            // the field initializer already creates one.
            m_rows = new List<ArrayContainer>();
        }

        /// <summary>
        /// Gets the hash id.
        /// </summary>
        public int HashId
        {
            get { return m_hashId; }
        }

        /// <summary>
        /// Gets the array data.
        /// </summary>
        public string[][] Data
        {
            // Each call builds a new outer array, but the inner row arrays are the stored ones, so
            // editing them changes this instance without updating HashId.
            get { return m_rows.Select(r => r.TheArray).ToArray(); }
        }

        /// <summary>
        /// Gets the number of rows in this data set.
        /// </summary>
        public int NumRows
        {
            get { return m_rows.Count; }
        }

        /// <summary>
        /// Gets the maximum number of columns in this data set.
        /// </summary>
        [DataMemberAttribute]
        [ProtoMember(3)]
        public int NumColumns { get; private set; }

        /// <summary>
        /// Adds the row data.
        /// </summary>
        /// <param name="rowData">The row data.</param>
        /// <returns>The hashid of the row data.</returns>
        int AddRowData(string[] rowData)
        {
            int colCount = rowData.Length;
            if (colCount < NumColumns)
            {
                // Array.Resize copies into a new array, so the caller's row array is left
                // unchanged. Rows are never cut, because NumColumns is the maximum length of all
                // rows.
                Array.Resize(ref rowData, NumColumns);
                for (int c = colCount; c < NumColumns; c++)
                {
                    // Resize fills the new slots with null. They are set to empty strings so that
                    // every cell can be hashed and serialized.
                    rowData[c] = "";
                }
            }
            var vendArray = new ArrayContainer(rowData);
            m_rows.Add(vendArray);
            return vendArray.HashId;
        }

        public override int GetHashCode()
        {
            return HashId;
        }

        /// <summary>
        /// Creates a string from the data.
        /// </summary>
        /// <returns>The data stored in this class as a string including delimiters.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var aRow in m_rows)
            {
                foreach (var str in aRow.TheArray)
                {
                    // Each cell is wrapped in dashes, so a row of "a" and "b" prints as "-a--b-",
                    // and an empty cell prints as "--".
                    sb.Append("-" + str + "-");
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Container in a container to use simple containers in the remote client.
        /// </summary>
        [DataContractAttribute]
        [ProtoContract]
        class ArrayContainer
        {

            public ArrayContainer(string[] array)
            {
                TheArray = array;
                int id = 0;
                if (TheArray != null)
                    for (int index = 0; index < TheArray.Length; index++)
                    {
                        var anA = TheArray[index];
                        // Each cell hash is weighted by its 1-based column, so ["a","b"] gives
                        // hash("a")*1 + hash("b")*2. A null cell throws NullReferenceException.
                        // String hash codes are not guaranteed to match across processes or
                        // runtime versions, so HashId values are only comparable when they were
                        // computed the same way.
                        id += anA.GetHashCode() * (index + 1);
                    }
                HashId = id;
            }

            public ArrayContainer()
                : this(Array.Empty<string>())
            {}

            [DataMemberAttribute(Order = 1)]
            [ProtoMember(1)]
            public string[] TheArray { get; private set; }

            [ProtoMember(2)]
            [DataMemberAttribute(Order = 2)]
            public int HashId { get; set; }

            public override int GetHashCode()
            {
                return HashId;
            }
        }
    }

    #endregion

    #region FxSlotPresetFileMetadata

    [ProtoContract]
    [DataContract]
    public class FxSlotPresetFileMetadata : FileMetadata
    {
        public FxSlotPresetFileMetadata()
        {}

        [ProtoMember(1)]
        [DataMember]
        public EffectsRackType SavedEffectsRackSlotType { get; set; }

        public override string ToString()
        {
            return base.ToString() + " "
                   + SavedEffectsRackSlotType;
        }
    }

    #endregion

    #region FxRackSlotPresetFileMetadata

    [ProtoContract]
    [DataContract]
    public class FxRackSlotPresetFileMetadata : FileMetadata
    {
        public FxRackSlotPresetFileMetadata()
        {}

        [DataMember]
        [ProtoMember(1)]
        public int NumSavedRackPresets { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public int NumSavedSlotPresets { get; set; }

        public override string ToString()
        {
            return base.ToString() + " "
                   + NumSavedRackPresets + " "
                   + NumSavedSlotPresets;
        }

    }

    #endregion

    #region PathPresetFileMetadata

    [DataContract]
    [ProtoContract]
    public class PathPresetFileMetadata : FileMetadata
    {
        /// <summary>Initializes a new instance of the PathPresetFileMetadata class.</summary>
        public PathPresetFileMetadata()
        {
            // The list is created here because it has only a private setter. Callers add to it
            // through the Add methods instead of replacing it.
            SavedPresetUISectionList = new List<PresetUISection>();
        }

        /// <summary>
        /// Gets the saved path presets from this UI file.
        /// Presets are the paths themselves held int he domain project objects, so the UI file indexes
        /// a set of paths by id.
        /// </summary>
        [Obsolete("Superseded by SavedPresetUISectionList")]
        [DataMemberAttribute]
        [ProtoMember(1)]
        public PresetUISection SavedPresetUISection { get; set; }

        /// <summary>
        /// Gets the specific regularity of any presets in this file.
        /// </summary>
        [DataMemberAttribute]
        [ProtoMember(2)]
        public AssignerRegularity SavedPresetPathRegularity { get; set; }

        /// <summary>
        /// Gets the sections to which these presets are associated
        /// This includes the ID, if there is one.
        /// </summary>
        [DataMemberAttribute]
        [ProtoMember(3)]
        public List<PresetUISection> SavedPresetUISectionList { get; private set; }

        /// <summary>
        /// Adds a preset UI section to the list.
        /// </summary>
        /// <param name="sectionToAdd">The section to add.</param>
        public void AddPresetUISectionToList(PresetUISection sectionToAdd)
        {
            // Duplicates are skipped using PresetUISection equality. Without an equality override,
            // this compares references, so equal copies are both added.
            if (SavedPresetUISectionList.Contains(sectionToAdd)) return;
            SavedPresetUISectionList.Add(sectionToAdd);
        }

        /// <summary>
        /// Adds sections to the list.
        /// </summary>
        /// <param name="sectionsToAdd">The sections to add.</param>
        public void AddPresetUISectionsToList(IEnumerable<PresetUISection> sectionsToAdd)
        {
            // A null sequence throws, and duplicates within the sequence are also skipped.
            foreach (var aSection in sectionsToAdd) AddPresetUISectionToList(aSection);
        }

        public override string ToString()
        {
            return base.ToString() + " "
                   + SavedPresetPathRegularity + " "
                   + String.Join(",", SavedPresetUISectionList);
        }
    }

    #endregion
}
