/*
 * Reports the state of a progress popup: whether an update is running, a message, a percentage and
 * an optional failure flag.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class ProgressPopupValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public bool UpdateInProgress { get; private set; }
        [DataMember]
        [ProtoMember(2)]
        public string Message { get; private set; }
        /// <summary>
        /// Stored as passed; no range check is made here.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public int PercentageProgress { get; private set; }
        /// <summary>
        /// Null by default, which is distinct from an explicit false.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        public bool? HasFailed { get; private set; }

        public ProgressPopupValueEventArgs(bool updateInProgress, string message, int percentageProgress,
                                           bool? hasFailed = null)
        {
            UpdateInProgress = updateInProgress;
            Message = message;
            PercentageProgress = percentageProgress;
            HasFailed = hasFailed;
        }

        // Protobuf
        public ProgressPopupValueEventArgs()
        {
        }
    }
}
