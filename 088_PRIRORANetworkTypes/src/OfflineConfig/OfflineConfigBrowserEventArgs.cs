using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.OfflineConfig
{
    /// <summary>
    /// Browser settings for offline configuration files, with both lists starting empty rather than
    /// null.
    /// </summary>
    [DataContract, ProtoContract]
    public class OfflineConfigBrowserEventArgs : FileNavigatorAssignerArgs
    {
        public OfflineConfigBrowserEventArgs()
        {
            LastImportData = new List<OfflineConfigCmdData>();
            ClientTypeFileExtensions = new List<System.Tuple<ClientDataType, string>>();
        }

        [DataMember, ProtoMember(1)]
        public List<OfflineConfigCmdData> LastImportData { get; set; }

        /// <summary>
        /// The client types and the associated file extensions that remain active after their association
        /// is specified by the call to this assigner.  It is a list of tuples consisting of the ClientDataType
        /// and the file extensions that should be linked to the data type.  Each data type can have any number of
        /// file extensions - all must be unique.
        /// </summary>
        [DataMember, ProtoMember(2)]
        public List<System.Tuple<ClientDataType, string>> ClientTypeFileExtensions { get; set; }
    }
}
