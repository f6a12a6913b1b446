using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <inheritdoc cref="ValueEventArgs" />
    /// <summary>
    /// The value of a data message which contains fader automation data
    /// <para>
    /// This is marked explicitly as a DataContract as protobuf-net's AsReferenceDefault property is true.
    /// </para>
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class AutomationWriteValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Used by the serializers, and leaves the surface id unset.
        /// </summary>
        public AutomationWriteValueEventArgs()
        {
        }

        /// <summary>
        /// surfaceId is the packed short form that a SurfaceId converts to implicitly, for example
        /// 0x0305.
        /// </summary>
        public AutomationWriteValueEventArgs(short surfaceId)
        {
            SurfaceId = surfaceId;
        }
    }
}
