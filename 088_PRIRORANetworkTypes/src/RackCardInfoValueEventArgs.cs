/*
 * Event argument that reports the card inventory of every rack together with the firmware update
 * state: updating and refreshing flags, a progress value and a count of requested updates. It can
 * be serialized by the DataContract serializer and protobuf-net.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    using PRIRORA.NetworkTypes.FirmwareUpdate;

    [DataContract]
    [ProtoContract]
    public class RackCardInfoValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public List<RackCardInfo> RackCardInfoListValue { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public bool IsUpdating { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public bool IsRefreshing { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public int UpdatingProgress { get; set; }

        [DataMember]
        [ProtoMember(5)]
        public int NumberUpdateRequested { get; set; }

        /// <summary>
        /// Keeps the list reference as given; the optional arguments default to an idle state with
        /// zero progress and no requests.
        /// </summary>
        public RackCardInfoValueEventArgs(List<RackCardInfo> rackCardInfoList, bool isUpdating = false, bool isRefreshing = false, int updatingProgress = 0, int numberUpdateRequested = 0)
        {
            this.RackCardInfoListValue = rackCardInfoList;
            this.IsUpdating = isUpdating;
            this.IsRefreshing = isRefreshing;
            this.UpdatingProgress = updatingProgress;
            this.NumberUpdateRequested = numberUpdateRequested;
        }

        /// <summary>
        /// Private, so outside code must use the public constructor or Empty; it starts with an
        /// empty, non-null list.
        /// </summary>
        private RackCardInfoValueEventArgs()
        {
            RackCardInfoListValue = new List<RackCardInfo>();
            IsUpdating = false;
            IsRefreshing = false;
            UpdatingProgress = 0;
            NumberUpdateRequested = 0;
        }

        /// <summary>
        /// One shared instance; its properties are settable and its list can be changed, so any
        /// change made through it is seen by every later user of Empty.
        /// </summary>
        public static readonly RackCardInfoValueEventArgs Empty = new RackCardInfoValueEventArgs();
    }
}
