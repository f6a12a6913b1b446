/*
 * Reports a touch on or touch off from a surface. Shared static instances are available, or the
 * public constructor adds a surface id, and only the serialized touch type is held here.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class TouchValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly TouchEventType m_touchValue;

        /// <summary>
        /// Private, so outside code must pass a surface id. Only the static TouchOn and TouchOff
        /// instances are built without one.
        /// </summary>
        private TouchValueEventArgs(TouchEventType touchValue)
        {
            m_touchValue = touchValue;
        }

        public TouchValueEventArgs(TouchEventType touchValue, short surfaceId)
            : this(touchValue)
        {
            SurfaceId = surfaceId;
        }

        // For protobuf deserialization
        public TouchValueEventArgs()
        {
        }

        /// <summary>
        /// The two instances are shared, so changing their base state, such as SurfaceId, would
        /// affect every holder.
        /// </summary>
        public static readonly TouchValueEventArgs TouchOn = new TouchValueEventArgs(TouchEventType.TouchOn);
        public static readonly TouchValueEventArgs TouchOff = new TouchValueEventArgs(TouchEventType.TouchOff);

        public TouchEventType TouchValue { get { return m_touchValue; } }

        public override string ToString()
        {
            return base.ToString() + " " + TouchValue.ToString();
        }
    }
}
