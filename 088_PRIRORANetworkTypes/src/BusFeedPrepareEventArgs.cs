using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    //  Any validation of the value inherited from EnumPrepareEventArgs<T> is assigned to AvailableFeedPoints,
    //  a list of entries which supercedes the list of values of T.
    [DataContract]
    [ProtoContract]
    public class BusFeedPrepareEventArgs : EnumPrepareEventArgs<BusFeedPoint>
    {
        /// <summary>
        /// This exposes the base's ValidEnumEntries under a bus-specific name. Setting it replaces
        /// the valid-value list.
        /// </summary>
        public IReadOnlyList<BusFeedPoint> AvailableFeedPoints
        {
            get { return ValidEnumEntries; }
            set { ValidEnumEntries = value; }
        }

        public BusFeedPrepareEventArgs()
        {
        }

        public override string ToString()
        {
            // The list is appended through its own ToString, not by listing its elements.
            return base.ToString() + " " + AvailableFeedPoints;
        }
    }
}
