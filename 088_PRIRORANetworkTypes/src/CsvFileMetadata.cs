using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// The metadata for a Csv file to send to the client.
    /// </summary>

    [ProtoContract]
    [DataContract]
    public class CsvFileMetadata : FileMetadata {
        #region Properties - default
        /// <summary>
        /// Tags 1 to 3 here are separate from the base class tags, because protobuf-net stores
        /// subtype members in their own nested message under the ProtoInclude tag.
        /// </summary>
        [ProtoMember (1)] [DataMember] public string FullPath { get; set; }
        /// <summary>
        /// Holds a list of colums for each row in file (empty strings indicate end of columns).
        /// NumCols x NumRows.
        /// </summary>
        [ProtoMember (2)] [DataMember] public CsvDataArray CsvData { get; set; }
        [ProtoMember (3)] [DataMember] public string UserInfoStr { get; set; }
        /// <summary>
        /// True only when a data array is present; an empty but present array still counts as
        /// valid.
        /// </summary>
        public bool DataValid { get { return CsvData != null; } }
        #endregion
    }
}
