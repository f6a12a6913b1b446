namespace PRIRORA.NetworkTypes
{
    using ProtoBuf;
    using System.Runtime.Serialization;

    /// <summary>
    /// Value event args that has a reset value attribute -- denotes a request to manually
    /// change the associated value.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ResetValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Parameterless constructor is used by the serializers.
        /// </summary>
        public ResetValueEventArgs() : base() { }

        /// <summary>
        /// Records which surface the reset request targets; no other value is set.
        /// </summary>
        public ResetValueEventArgs(short surfaceId) : base()
        {
            SurfaceId = surfaceId;
        }
    }
}
