/*
 * Event payload reporting rack card information together with firmware update status: whether an
 * update or a refresh is running, the progress and how many updates were requested. The public
 * constructor defaults every status to false or zero, while the private parameterless one also
 * creates an empty list and backs the shared Empty instance.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Oracle.FirmwareUpdate
{
    [DataContract, ProtoContract]
    public class RackCardInfoValueEventArgs : ValueEventArgs
    {
        [DataMember, ProtoMember(1)]
        public List<RackCardsInformation.RackCardInfo> RackCardInfoListValue { get; set; }

        [DataMember, ProtoMember(2)]
        public bool IsUpdating { get; set; }

        [DataMember, ProtoMember(3)]
        public bool IsRefreshing { get; set; }

        [DataMember, ProtoMember(4)]
        public int UpdatingProgress { get; set; }

        [DataMember, ProtoMember(5)]
        public int NumberUpdateRequested { get; set; }

        public RackCardInfoValueEventArgs(List<RackCardsInformation.RackCardInfo> rackCardInfoList,
            bool isUpdating = false, bool isRefreshing = false, int updatingProgress = 0, int numberUpdateRequested = 0)
        {
            RackCardInfoListValue = rackCardInfoList;
            IsUpdating = isUpdating;
            IsRefreshing = isRefreshing;
            UpdatingProgress = updatingProgress;
            NumberUpdateRequested = numberUpdateRequested;
        }

        private RackCardInfoValueEventArgs()
        {
            RackCardInfoListValue = new List<RackCardsInformation.RackCardInfo>();
            IsUpdating = false;
            IsRefreshing = false;
            UpdatingProgress = 0;
            NumberUpdateRequested = 0;
        }

        /// <summary>
        /// Empty is one shared instance whose properties have public setters, so a change made
        /// through it is seen by every holder of the reference.
        /// </summary>
        public static readonly RackCardInfoValueEventArgs Empty = new RackCardInfoValueEventArgs();
    }
}
