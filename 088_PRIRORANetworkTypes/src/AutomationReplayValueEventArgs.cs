using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <inheritdoc cref="ValueEventArgs" />
    /// <summary>
    /// The value of a data message which contains a request to replay recorded automation data
    /// <para>
    /// This is marked explicitly as a DataContract as protobuf-net's AsReferenceDefault property is true.
    /// </para>
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class AutomationReplayValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Used by the serializers, and leaves the surface id unset.
        /// </summary>
        public AutomationReplayValueEventArgs()
        {
        }

        /// <summary>
        /// surfaceId is the packed short form, with the mode in the high byte and the index in the
        /// low byte. A SurfaceId converts to it implicitly.
        /// </summary>
        public AutomationReplayValueEventArgs(short surfaceId)
        {
            SurfaceId = surfaceId;
        }
    }
}
