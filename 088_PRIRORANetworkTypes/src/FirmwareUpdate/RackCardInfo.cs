/*
 * Pairs a rack's type and number with the list of main cards fitted in it, for DataContract and
 * protobuf-net serialization. RackTypeAndNumber is a struct, so it is never null; after the
 * parameterless constructor it holds Unknown:0.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.FirmwareUpdate
{
    [DataContract]
    [ProtoContract]
    public class RackCardInfo
    {
        public RackCardInfo()
        {
        }

        /// <summary>
        /// Shallow copy: the new object shares the same MainCardsList instance, and a null argument
        /// throws NullReferenceException on the first property read.
        /// </summary>
        public RackCardInfo(RackCardInfo rackCardInfo)
        {
            this.RackTypeAndNumber = rackCardInfo.RackTypeAndNumber;
            this.MainCardsList = rackCardInfo.MainCardsList;
        }

        public RackCardInfo(RackTypeAndNumber rackTypeAndNumber, List<MainCardInfo> mainCardsList)
        {
            RackTypeAndNumber = rackTypeAndNumber;
            MainCardsList = mainCardsList;
        }

        [DataMember]
        [ProtoMember(1)]
        public RackTypeAndNumber RackTypeAndNumber { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public List<MainCardInfo> MainCardsList { get; private set; }

        /// <summary>
        /// A null list, as after the parameterless constructor, gives the "with no main cards"
        /// text.
        /// </summary>
        public override string ToString()
        {
            if (MainCardsList == null)
                return $"{RackTypeAndNumber.RackType} rack, number {RackTypeAndNumber.RackNumber} with no main cards";
            return $"{RackTypeAndNumber.RackType} rack, number {RackTypeAndNumber.RackNumber} " +
                   $"with {MainCardsList.Count} main cards";
        }
    }
}
