using System.Runtime.Serialization;
using ProtoBuf;


namespace PRIRORA.NetworkTypes
{
// -----------------------------------------------------------------------------
//
// InverseTileBitmapDisplayValueEventArgs.cs
//
// This class is used to send/receive a single Boolean value over the 
// network and through the event bus while still incorporating the 
// event bus counter from the base class.
//
// One Boolean value, event counter.
//
// -----------------------------------------------------------------------------


    [DataContract]
    [ProtoContract]
    public class InverseTileBitmapDisplayValueEventArgs : BoolValueEventArgs
    {
        /// <summary>
        /// Passes the flag to the Boolean base class. This type adds no fields, so it differs from
        /// the base only by type, which lets handlers tell it apart.
        /// </summary>
        public InverseTileBitmapDisplayValueEventArgs(bool boolValue)
            : base(boolValue)
        {
        }

        /// <summary>
        /// Needed by protobuf-net and DataContract deserialization. The value stays at the base
        /// default until it is filled in.
        /// </summary>
        public InverseTileBitmapDisplayValueEventArgs()
        {
        }
    }
}
