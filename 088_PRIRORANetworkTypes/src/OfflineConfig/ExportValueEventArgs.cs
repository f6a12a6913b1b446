/*
 * Event payload listing the offline-configuration entries to export; the list starts empty and is
 * settable, so the payload declares itself not immutable.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.OfflineConfig
{
    [DataContract, ProtoContract]
    public class ExportValueEventArgs : ValueEventArgs
    {
        public ExportValueEventArgs()
        {
            ExportCmdDatas = new List<OfflineConfigCmdData>();
        }

        [DataMember, ProtoMember(1)]
        public List<OfflineConfigCmdData> ExportCmdDatas { get; set; }

        public override bool CanBeConsideredImmutable => false;
    }
}
