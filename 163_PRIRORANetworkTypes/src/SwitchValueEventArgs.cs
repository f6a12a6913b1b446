/*
 * Reports a switch event type from a surface. Static instances, built without a surface id, cover
 * each event type and are shared across callers. The public constructor adds a surface id, the
 * parameterless one serves deserialization, and the protected one lets subclasses set the type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Type representing an upstream (entire firmware to mixer) message indicating that a switch
    /// has been pressed on the surface.
    /// </summary>
    [DataContract]
    [KnownType(typeof(TileSwitchValueEventArgs))]
    [ProtoContract]
    [ProtoInclude(100, typeof(TileSwitchValueEventArgs))]
    public class SwitchValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// These shared instances are never given a SurfaceId, and a change to SurfaceId or other
        /// base state on one would reach every user.
        /// </summary>
        public static readonly SwitchValueEventArgs NotSet = new SwitchValueEventArgs(SwitchEventType.NotSet);
        public static readonly SwitchValueEventArgs PrePress = new SwitchValueEventArgs(SwitchEventType.PrePress);
        public static readonly SwitchValueEventArgs Press = new SwitchValueEventArgs(SwitchEventType.Press);
        public static readonly SwitchValueEventArgs Release = new SwitchValueEventArgs(SwitchEventType.Release);
        public static readonly SwitchValueEventArgs On = new SwitchValueEventArgs(SwitchEventType.On);
        public static readonly SwitchValueEventArgs Off = new SwitchValueEventArgs(SwitchEventType.Off);


        /// <summary>
        /// Being readonly means only a constructor or the serializer sets it, so SwitchValue stays
        /// fixed for an instance.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly SwitchEventType m_switchValue;

        /// <summary>
        /// Being protected, it lets the static instances and subclasses such as
        /// TileSwitchValueEventArgs build an instance without a surface id.
        /// </summary>
        protected SwitchValueEventArgs(SwitchEventType switchValue)
        {
            m_switchValue = switchValue;
        }
        
        public SwitchValueEventArgs(SwitchEventType switchValue, short surfaceId)
            : this(switchValue)
        {
            SurfaceId = surfaceId;
        }

        // For protobuf deserialization
        public SwitchValueEventArgs()
        {
        }

        public SwitchEventType SwitchValue
        {
            get
            {
                return m_switchValue;
            }
        }

        public override string ToString()
        {
            return base.ToString() + " " + m_switchValue.ToString();
        }
    }
}
