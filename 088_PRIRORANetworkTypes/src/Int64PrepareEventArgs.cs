/*
 * Extends the prepare event with a 64-bit minimum and maximum travel, serialized under tags 1 and
 * 2 and appended to the base text.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Extension to PrepareEventArgs which includes holds a minimum and maximum value
    /// </summary>
    [DataContract, ProtoContract, Serializable]
    public class Int64PrepareEventArgs : PrepareEventArgs
    {
        /// <summary>
        /// Construct an over-ride PrepareEventArgs
        /// </summary>
        public Int64PrepareEventArgs()
        {
            // Defaults
            TravelMin = 0;
            // Both bounds start at 0, a long's default; nothing in this class checks that
            // TravelMin does not exceed TravelMax.
            TravelMax = 0;
        }

        //-----------------------------------------------------------------------------------------

        [DataMember, ProtoMember(1)]
        public long TravelMin { get; set; }

        [DataMember, ProtoMember(2)]
        public long TravelMax { get; set; }

        //-----------------------------------------------------------------------------------------

        public override string ToString()
        {
            // Example: bounds -5 and 10 append Min=-5 Max=10.
            return base.ToString() + " Min=" + TravelMin + " Max=" + TravelMax;
        }

        //-----------------------------------------------------------------------------------------

    }
}
