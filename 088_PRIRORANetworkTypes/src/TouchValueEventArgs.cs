/*
 * Serializable touch event value holding a TouchEventType. The shared TouchOn and TouchOff
 * instances cover cases where no surface is given, and the public constructor also sets SurfaceId.
 */
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class TouchValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly TouchEventType m_touchValue;
        
        public TouchEventType TouchValue
        {
            get
            {
                return m_touchValue;
            }
        }

        /// <summary>
        /// These two instances are shared by every caller, so nothing should change their state.
        /// </summary>
        public static readonly TouchValueEventArgs TouchOn = new TouchValueEventArgs(TouchEventType.TouchOn);
        public static readonly TouchValueEventArgs TouchOff = new TouchValueEventArgs(TouchEventType.TouchOff);

        private TouchValueEventArgs(TouchEventType touchValue)
        {
            m_touchValue = touchValue;
        }

        public TouchValueEventArgs(TouchEventType touchValue, short surfaceId) :
            this(touchValue)
        {
            SurfaceId = surfaceId;
        }

        public override string ToString()
        {
            // Appends the touch value to the base class's text, separated by one space.
            return base.ToString() + " " + TouchValue.ToString();
        }

        /// <summary>
        /// Leaves the touch value at the enum's default value and sets no surface.
        /// </summary>
        public TouchValueEventArgs()
        {}
    }
}
