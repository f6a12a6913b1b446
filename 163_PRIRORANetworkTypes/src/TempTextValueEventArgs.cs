/*
 * A text value event whose only difference from TextValueEventArgs is its own serialized type.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class TempTextValueEventArgs : TextValueEventArgs
    {
        public TempTextValueEventArgs(string txtValue)
            : base(txtValue)
        {
        }

        // For protobuf deserialization
        public TempTextValueEventArgs()
        {
        }
    }

}
