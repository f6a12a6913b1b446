/*
 * A bool value event that adds no members and only gives the inherited bool its own contract type.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class InverseTileBitmapDisplayValueEventArgs: BoolValueEventArgs
    {
        public InverseTileBitmapDisplayValueEventArgs(bool boolValue) : base(boolValue)
        {
        }

        public InverseTileBitmapDisplayValueEventArgs()
        {
        }
    }
}
