/*
 * Event payload listing the offline-configuration entries to import; the constructor creates an
 * empty list so callers can append directly, and the payload declares itself not immutable.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.OfflineConfig
{
    [DataContract, ProtoContract]
    public class ImportValueEventArgs : ValueEventArgs
    {
        public ImportValueEventArgs()
        {
            ImportCmdDatas = new List<OfflineConfigCmdData>();
        }

        [DataMember, ProtoMember(1)]
        public List<OfflineConfigCmdData> ImportCmdDatas { get; set; }

        public override bool CanBeConsideredImmutable => false;
    }
}
