/*
 * Log entry recording a kind of modification, its time and the client names it touched, sent as a
 * data contract work element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
    [DataContract]
    public class ClientModificationLogData : WorkElementData
    {
        [DataMember]
        public Modification ModificationType { get; set; }

        [DataMember]
        public DateTime DataModificationTime { get; set; }

        [DataMember]
        public List<string> ModifiedClientNames { get; set; }

        public override string ToString()
        {
            return ModificationType + ":Time:" + DataModificationTime.ToLongTimeString() +
                   ":" + string.Join(",", ModifiedClientNames ?? new List<string>());
        }
    }
}
