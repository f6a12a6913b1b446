/*
 * Holds eleven values for one assigner exchange: nine 64-bit time values and two integer batch
 * sizes, for the send and return batches. The class is marked for data contract serialization, and
 * each property is written under its own member name.
 */
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// Only members marked with DataMember are serialized, so a property added without the
    /// attribute is left out of the serialized form.
    /// </summary>
    [DataContract]
    public class AssignerProfile {
        [DataMember]
        public Int64 SendTime { get; set; }

        [DataMember]
        public Int64 AddToBatchTime { get; set; }

        [DataMember]
        public Int64 SendBatchTxTime { get; set; }

        [DataMember]
        public Int64 SendBatchRxTime { get; set; }

        [DataMember]
        public Int64 InputTime { get; set; }

        [DataMember]
        public Int64 SendToDisplaysTime { get; set; }

        [DataMember]
        public Int64 AddToReturnBatchTime { get; set; }

        [DataMember]
        public Int64 ReturnBatchTxTime { get; set; }

        [DataMember]
        public Int64 ReturnBatchRxTime { get; set; }


        [DataMember]
        public int ReturnBatchSize { get; set; }

        [DataMember]
        public int SendBatchSize { get; set; }
    }
}
