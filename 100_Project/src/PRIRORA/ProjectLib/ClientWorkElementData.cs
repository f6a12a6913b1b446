/*
 * Defines the file-backed project item payloads and the fixed 256-byte binary header at the start
 * of each item's data. ClientDataHeader builds that header from a ProjectItemMemento, and its
 * readers check the signature first and then read the versions, names and serialization scheme
 * back from raw bytes. LoadableBinaryItemData reads root/directory/file plus an extension into
 * Data and then takes ItemName from that header. LegacyProjectItemData does the same from a .xml
 * file, passes the bytes through its two streams and puts a freshly made header in front of them.
 * ProjectItemFileData supplies the names, the .dat path rule and the check that a path stays under
 * the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.Severity;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using ProtoBuf;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Log record of one file system change; it has no protobuf attributes and is not among
    /// WorkElementData's KnownType or ProtoInclude entries.
    /// </summary>
    [DataContract]
    public class FileModificationLogData : WorkElementData
    {
        private string _FsPath;
        private bool _IsDir;
        private DateTime _ModificationTime;
        private FileModificationType _ModificationType;

        public FileModificationLogData()
        {
        }

        [DataMemberAttribute]
        public string FsPath
        {
            get
            {
                return this._FsPath;
            }
            set
            {
                this._FsPath = value;
            }
        }

        [DataMemberAttribute]
        public bool IsDir
        {
            get
            {
                return this._IsDir;
            }
            set
            {
                this._IsDir = value;
            }
        }

        [DataMemberAttribute]
        public DateTime ModificationTime
        {
            get
            {
                return this._ModificationTime;
            }
            set
            {
                this._ModificationTime = value;
            }
        }

        [DataMemberAttribute]
        public FileModificationType ModificationType
        {
            get
            {
                return this._ModificationType;
            }
            set
            {
                this._ModificationType = value;
            }
        }

        public override string ToString()
        {
            // The output is the modification type, then Dir or File chosen by IsDir, then the
            // quoted path and the time in the current culture's default DateTime format.
            return string.Format("{0}:{1} path='{2}', time={3}", ModificationType, IsDir ? "Dir" : "File", FsPath, ModificationTime.ToString()); ;
        }
    } // end of class FileModificationLogData : WorkElementData

    /// <summary>
    /// Tags 202 and 203 identify the two subclasses inside a protobuf stream, so changing them
    /// makes data written with the old tags decode differently.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(202, typeof(LoadableBinaryItemData))]
    [ProtoInclude(203, typeof(SaveableBinaryItemData))]
    [DataContract]
    public class BinaryProjectItemData : ProjectItemFileData
    {
        /// <summary>
        /// For the subclasses in these files this starts with the 256-byte ClientDataHeader, since
        /// they read their names from it; it is null until set or loaded.
        /// </summary>
        private byte[] _Data;

        public BinaryProjectItemData()
        {
        }

        [ProtoMember(1)]
        [DataMemberAttribute]
        public byte[] Data
        {
            get
            {
                return this._Data;
            }
            set
            {
                this._Data = value;
            }
        }
    } // end of class BinaryProjectItemData : ProjectItemFileData

    /// <summary>
    /// Header layout: signature at 0, major version at 4, minor version at 8, name length at 12
    /// with name bytes from 16, file-name length at 48 with bytes from 52, and serialization scheme
    /// at 84; bytes that are never written stay zero.
    /// </summary>
    public static class ClientDataHeader
    {
        public const uint HeaderLength = 256;    // the header length in bytes 
        /// <summary>
        /// MakeDataHeader's &gt;= checks cap each name at 31 characters, so the name bytes 16..46
        /// end before offset 48 and the file-name bytes 52..82 end before offset 84.
        /// </summary>
        public const int MaxstringLength = 32;     // all the non-binary strings are given a 32 byte max space.

        public const uint ProjectItemDataSignature = 0x4A4F5250; // "PROJ"

        public const int SignatureOffset = 0;
        public const int MajorVersionOffset = 0 + 4;
        public const int MinorVersionOffset = MajorVersionOffset + 4;

        // NAME
        public const int ItemNameLengthOffset = MinorVersionOffset + 4;         // Offset in bytes to the length of the name string
        public const int ItemNameOffset = ItemNameLengthOffset + 4; // Offset in bytes to the name string

        // FILENAME WITHOUT EXTENSION
        public const int ItemFileNameLengthOffset = 48; // 4 bytes for name length and 32 bytes for the name
        public const int ItemFileNameOffset = ItemFileNameLengthOffset + 4;  // 4 bytes for length and then name

        public const int ItemSerializationSchemeOffset = 84;

        // This is ok to do and is preferred as it doesnt rely upon creation and serialization of BinaryProjectItems and may be used 
        // in situations where interactions go through the 'Memento' which does not include the Data.
        public static byte[] MakeDataHeader(ProjectItemMemento clientItemMemento, MementoSerializationScheme serScheme)
        {

            if (clientItemMemento.Name.Length >= MaxstringLength)
                throw new System.InvalidOperationException("Item name is too long!");

            if (clientItemMemento.Filename.Length >= MaxstringLength)
                throw new System.InvalidOperationException("Item file name is too long!");

            // The MemoryStream wraps this fixed array and cannot grow it, so every write lands in
            // these 256 bytes.
            byte[] clientHeader = new byte[HeaderLength];

            using (MemoryStream ms = new MemoryStream(clientHeader))
            {
                // BitConverter writes each integer as 4 bytes in the machine's byte order, and the
                // readers below decode with BitConverter as well, so writer and reader must share
                // that order.
                ms.Write(BitConverter.GetBytes(ProjectItemDataSignature), 0, 4);
                ms.Write(BitConverter.GetBytes(clientItemMemento.MementoMajorVersion), 0, 4);
                ms.Write(BitConverter.GetBytes(clientItemMemento.MementoMinorVersion), 0, 4);

                ms.Write(BitConverter.GetBytes(clientItemMemento.Name.Length), 0, 4);
                // ASCII gives one byte per character, so Name.Length bytes covers the whole
                // encoded name; characters outside ASCII are stored as '?'.
                ms.Write(System.Text.Encoding.ASCII.GetBytes(clientItemMemento.Name), 0, clientItemMemento.Name.Length);

                // Skips the unused rest of the name slot, so the file-name field starts at offset
                // 48 whatever the name's length.
                ms.Seek(ItemFileNameLengthOffset, System.IO.SeekOrigin.Begin);
                ms.Write(BitConverter.GetBytes(clientItemMemento.Filename.Length), 0, 4);
                ms.Write(System.Text.Encoding.ASCII.GetBytes(clientItemMemento.Filename), 0, clientItemMemento.Filename.Length);

                // Puts the scheme at 84 regardless of the file name's length.
                ms.Seek(ItemSerializationSchemeOffset, System.IO.SeekOrigin.Begin);
                ms.Write(BitConverter.GetBytes((Int32)serScheme), 0, 4);
            }

            return clientHeader;
        }

        /// <summary>
        /// Returns a copy of only the first 256 bytes, taken after the signature check; Array.Copy
        /// throws when data is shorter than 256 bytes.
        /// </summary>
        public static byte[] ExtractDataheader(byte[] data)
        {
            OrderResource(data);        // Throws if not

            byte[] header = new byte[HeaderLength];
            Array.Copy(data, header, HeaderLength);
            return header;
        }

        public static int GetMajorVersion(byte[] data)
        {
            OrderResource(data);        // Throws if not

            // Read as unsigned and cast to int, so a stored value above int.MaxValue comes back
            // negative.
            return (int)BitConverter.ToUInt32(data, MajorVersionOffset);
        }

        public static int GetMinorVersion(byte[] data)
        {
            OrderResource(data);        // Throws if not

            return (int)BitConverter.ToUInt32(data, MinorVersionOffset);
        }

        public static string GetItemName(byte[] data)
        {
            OrderResource(data);        // Throws if not

            // The length comes straight from the header; if it runs past the end of data,
            // GetString throws instead of returning a partial name.
            Int32 nameLength = BitConverter.ToInt32(data, ItemNameLengthOffset);

            return System.Text.Encoding.ASCII.GetString(data, ItemNameOffset, nameLength);
        }

        public static string GetItemFileName(byte[] data)
        {
            OrderResource(data);        // Throws if not

            Int32 nameLength = BitConverter.ToInt32(data, ItemFileNameLengthOffset);

            return System.Text.Encoding.ASCII.GetString(data, ItemFileNameOffset, nameLength);
        }

        /// <summary>
        /// Returns false and sets s to ProtocolBuffers when the stored value is not a defined
        /// MementoSerializationScheme member, so callers always get a usable scheme and can still
        /// tell that the stored value was unknown.
        /// </summary>
        public static bool GetSerializationScheme(byte[] data, out MementoSerializationScheme s)
        {
            OrderResource(data);        // Throws if not

            int w = (int)BitConverter.ToUInt32(data, ItemSerializationSchemeOffset);

            bool defined = Enum.IsDefined(typeof(MementoSerializationScheme), w);
            s = defined ? (MementoSerializationScheme)w : MementoSerializationScheme.ProtocolBuffers;

            return defined;
        }

        /// <summary>
        /// Throws InvalidDataException unless the first 4 bytes equal ProjectItemDataSignature;
        /// each reader above calls it first, and BitConverter itself throws if the array is null or
        /// shorter than 4 bytes.
        /// </summary>
        private static void OrderResource(byte[] nameToken)
        {
            if (BitConverter.ToUInt32(nameToken, 0) != ClientDataHeader.ProjectItemDataSignature)
                throw new System.IO.InvalidDataException("Bad signature in item data");
        }

        /// <summary>
        /// Formats name, file name and version for logging; any exception from the readers, such as
        /// a bad signature or a short array, becomes a fixed marker string instead of propagating.
        /// The scheme is not included.
        /// </summary>
        public static string GetHeaderDataDiagnosticString(byte[] data)
        {
            try
            {
                var sb = new System.Text.StringBuilder();

                sb.AppendFormat("ItemName={0} ", GetItemName(data));
                sb.AppendFormat("ItemFileName={0} ", GetItemFileName(data));
                sb.AppendFormat("Version={0}.{1}", GetMajorVersion(data), GetMinorVersion(data));

                return sb.ToString();
            }
            catch (Exception)
            {
                return "INVALID HEADER DATA";
            }
        }
    } // end of class ClientDataHeader

    /// <summary>
    /// Loads version-1 items stored as .xml files so they end up with the same header-prefixed
    /// layout as other items. CompressionStream and MemStream must both be set before each load,
    /// because LoadData writes into the first, reads the second and disposes both.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class LegacyProjectItemData : LoadableBinaryItemData
    {
        public const string Version1FileExtension = ".xml";

        private Stream _CompressionStream;
        private MemoryStream _MemStream;

        public LegacyProjectItemData(string clientName, string dirName, string itemFullPath) : base(clientName, dirName, itemFullPath) { }


        public Stream CompressionStream
        {
            get { return _CompressionStream; }
            set { _CompressionStream = value; }
        }

        public MemoryStream MemStream
        {
            get { return _MemStream; }
            set { _MemStream = value; }
        }

        protected override void LoadData(string filePath)
        {
            // The path arrives without an extension from LoadFromFileSystem, and .xml takes the
            // place of the base class's .dat.
            filePath += Version1FileExtension;

            if (File.Exists(filePath))
            {
                using (Stream fs = File.OpenRead(filePath))
                {
                    try
                    {
                        // The file bytes are written through CompressionStream, and the item body
                        // is whatever MemStream holds after both streams are flushed.
                        fs.CopyTo(CompressionStream);

                        CompressionStream.Flush();
                        MemStream.Flush();

                        byte [] originalData = MemStream.ToArray();

                        this.Data = CheckEmulator(filePath, originalData);
                    }
                    finally
                    {
                        // Both streams are disposed even when the copy fails, so every load needs
                        // new stream instances.
                        if (CompressionStream != null)
                            CompressionStream.Dispose();

                        if (MemStream != null)
                            MemStream.Dispose();
                    }
                }
            }
            else
            {
                // Thrown before either stream is touched, so in this case the streams are left
                // undisposed.
                throw new System.IO.FileNotFoundException("File for reading V1 data no longer exists!");
            }
        }

        /// <summary>
        /// Puts a 256-byte header built from the file name, with scheme value 0, in front of the
        /// loaded bytes, so LoadFromFileSystem can read ItemName from the result as it does for
        /// .dat items.
        /// </summary>
        private byte[] CheckEmulator(string filePath, byte[] actualData)
        {
            // This adds a header to any data loaded from a v1 legacy file. 
            // The client/server projects need this to be handled as a normal project item. The legacy project loader/saver handles the translation.

            string actualItemName = Path.GetFileNameWithoutExtension(filePath);

            // The ToggleDirectory result and the bare file name both go into the memento, and if
            // either has 32 or more characters MakeDataHeader throws and the load fails.
            return (ClientDataHeader.MakeDataHeader(new ProjectItemMemento(null, ToggleDirectory(actualItemName), actualItemName, 1, int.MaxValue, false ), 0)).Concat(actualData).ToArray();
        }

        /// <summary>
        /// Only the exact names IOConfiguration and CueList map to their spaced forms, such as
        /// CueList to Cue List; any other name, including a differently cased one, is returned
        /// unchanged.
        /// </summary>
        private string ToggleDirectory(string name)
        {
            if (name == "IOConfiguration")
                return "IO Configuration";

            if (name == "CueList")
                return "Cue List";

            return name;
        }
    }

    /// <summary>
    /// Reads one item's bytes from disk and supports only the load half of
    /// IPerformsFileSystemOperations.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class LoadableBinaryItemData : BinaryProjectItemData, IPerformsFileSystemOperations
    {
        /// <summary>
        /// Subdirectory under the load root, set only by the constructor or by deserialization and
        /// checked for blank before every load.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly string m_directoryName;

        public LoadableBinaryItemData(string clientName, string directoryName, string itemFullPath)
        {
            this.ClientTagName = clientName;
            m_directoryName = directoryName;
            // Keeps only the bare file name, so a/b/Cue.dat becomes Cue; LoadData adds the
            // extension back when reading.
            this.ItemFileName = Path.GetFileNameWithoutExtension(itemFullPath);

        }

        public LoadableBinaryItemData() { }

        // Must have this because is defined elswehere as part of the same interface function
        public void SaveToFileSystem(string path)
        {
            // Load-only type: saving always throws NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Data is replaced before ItemName is read from its header, so a file without the
        /// signature throws InvalidDataException after Data has already changed.
        /// </summary>
        void IPerformsFileSystemOperations.LoadFromFileSystem(string path)
        {
            if (string.IsNullOrWhiteSpace(m_directoryName))
                throw new InvalidOperationException("Invalid load directory name for file " + ItemFileName);

            string itemPath = Path.Combine( path, m_directoryName, this.ItemFileName);
            // Throws before any file is touched when the combined path resolves outside path, for
            // example a directory name of ..\other.
            EnsureWithinRoot(path, itemPath);

            LoadData( itemPath );

            this.ItemName = ClientDataHeader.GetItemName(this.Data);
        }

        /// <summary>
        /// Overridable so LegacyProjectItemData can read .xml files; this version reads the whole
        /// .dat file into Data and traces its size.
        /// </summary>
        protected virtual void LoadData(string filePath)
        {
            filePath += FileExtension;

            if (File.Exists(filePath))
            {
                this.Data = File.ReadAllBytes(filePath);
                s_trace.TraceEvent(TraceEventType.Information, 0, "LoadData: got {0} bytes from {1}", this.Data.Length, filePath);
            }
            else
            {
                throw new System.IO.FileNotFoundException("File for reading data from does not exist.");
            }
        }

        string IPerformsFileSystemOperations.ItemDetails()
        {
            // Reports the client tag, directory and file name; this is also the prefix of
            // ToString.
            return ClientTagName + ":" + m_directoryName + "/" + this.ItemFileName;
        }

        /// <summary>
        /// Both paths are made absolute, and the root gets exactly one trailing separator, so root
        /// C:\p accepts C:\p\a but rejects C:\pq\a. A case-insensitive prefix test then decides,
        /// and an empty or null root means the current directory.
        /// </summary>
        private static void EnsureWithinRoot(string root, string candidate)
        {
            string rootFull = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string candidateFull = Path.GetFullPath(candidate);

            if (!candidateFull.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Item path is outside of the project directory: " + candidate);
        }

        public override string ToString()
        {
            // Shows the item details and the byte count, or NULL when nothing has been loaded.
            return ((IPerformsFileSystemOperations)this).ItemDetails() + ":bytes=" + ((Data == null) ? "NULL" : Data.Length.ToString());
        }
    }

    /// <summary>
    /// Base of the file-backed items: it holds the display name, file name and client tag, and maps
    /// them to root/ClientTagName/ItemFileName.dat. Tag 201 marks BinaryProjectItemData inside
    /// protobuf streams.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [ProtoInclude(201, typeof(BinaryProjectItemData))]
    public class ProjectItemFileData : WorkElementData
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ProjectItemFsData", SourceLevels.Error);

        /// <summary>
        /// Added to ItemFileName for every .dat path here and in LoadableBinaryItemData.LoadData.
        /// </summary>
        protected const string FileExtension = ".dat";

        private string _ItemName;
        private string _ItemFileName;
        private string _ClientTagName;

        public ProjectItemFileData() { }

        [ProtoMember(1)]
        [DataMember]
        public string ItemName
        {
            get
            {
                return this._ItemName;
            }
            set
            {
                this._ItemName = value;
            }
        }

        [ProtoMember(2)]
        [DataMember]
        public string ItemFileName
        {
            get
            {
                return this._ItemFileName;
            }
            set
            {
                this._ItemFileName = value;
            }
        }

        [ProtoMember(3)]
        [DataMember]
        public string ClientTagName
        {
            get
            {
                return this._ClientTagName;
            }
            set
            {
                this._ClientTagName = value;
            }
        }

        /// <summary>
        /// The path uses ClientTagName as its subdirectory and throws InvalidOperationException if
        /// it resolves outside rootDir; Path.Combine throws first when ClientTagName or
        /// ItemFileName is null.
        /// </summary>
        public string GetFullPath(string rootDir)
        {
            string fullPath = Path.Combine(rootDir, ClientTagName, ItemFileName + FileExtension);
            EnsureWithinRoot(rootDir, fullPath);
            return fullPath;
        }

        /// <summary>
        /// Uses the same containment rule as LoadableBinaryItemData's copy, so a change to one
        /// should be made to both.
        /// </summary>
        private static void EnsureWithinRoot(string root, string candidate)
        {
            string rootFull = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string candidateFull = Path.GetFullPath(candidate);

            if (!candidateFull.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Item path is outside of the project directory: " + candidate);
        }

        public bool ExistsInFileSystem(string pathRoot)
        {
            return (File.Exists(GetFullPath(pathRoot)));
        }

        /// <summary>
        /// Returns false without error when the file is absent, but the path check in GetFullPath
        /// can still throw before that.
        /// </summary>
        public bool DeleteInFileSystem(string pathRoot)
        {
            string thisFile = GetFullPath(pathRoot);

            if (!File.Exists(thisFile))
                return false;

            File.Delete(thisFile);

            return true;
        }
    } // end of class ProjectItemFileData
}
