using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// The metadata for an Html file to send to the client.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class HtmlFileMetadata : FileMetadata {
        #region Properties - default
        /// <summary>
        /// Stored in the HtmlFileMetadata nested message under tag 1; it does not clash with the
        /// base class tag 1.
        /// </summary>
        [ProtoMember (1)] [DataMember] public string InfoStr { get; set; }
        #endregion
    }
}
