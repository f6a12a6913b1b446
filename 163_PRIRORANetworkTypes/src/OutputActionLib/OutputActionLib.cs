/*
 * Defines the commands and payloads for output actions. OutputActionCmdData is an abstract command
 * base, with subclasses that set an action, delete it, or change its enabled or one-shot flag.
 * OutputActionEventArgs is the abstract action payload holding the armed, one-shot and fired
 * state, with MIDI, GPIO and event subclasses that each add a message. Both hierarchies list their
 * subclasses through KnownType for DataContract and through ProtoInclude for protobuf-net, so a
 * receiver can rebuild the right concrete type from a value typed as the base.
 */
using System.Runtime.Serialization;
using NetworkCommons;
using ProtoBuf;
using PRIRORA.NetworkTypes.EventLib;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;

namespace PRIRORA.NetworkTypes.OutputActionLib
{
    /// <summary>
    /// Each ProtoInclude number must stay unique within this base and must not match any of its
    /// ProtoMember numbers. Changing one makes messages that were already stored or sent decode as
    /// a different subclass, or fail.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [KnownType(typeof(OutputActionCmdDataSetOneShot))]
    [KnownType(typeof(OutputActionCmdDataSetEnabled))]
    [KnownType(typeof(OutputActionCmdDataDelete))]
    [KnownType(typeof(OutputActionCmdDataSet))]
    [ProtoInclude(100, typeof(OutputActionCmdDataSet))]
    [ProtoInclude(101, typeof(OutputActionCmdDataDelete))]
    [ProtoInclude(102, typeof(OutputActionCmdDataSetEnabled))]
    [ProtoInclude(103, typeof(OutputActionCmdDataSetOneShot))]
    public abstract class OutputActionCmdData
    {
        protected OutputActionCmdData()
        {
        }
    }

    [DataContract]
    [ProtoContract]
    public class OutputActionCmdDataSet : OutputActionCmdData
    {
        /// <summary>
        /// The private readonly field is serialised directly; the parameterless constructor leaves
        /// it null until the serializer fills it.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly OutputActionEventArgs m_outputAction;

        public OutputActionCmdDataSet(OutputActionEventArgs outputAction)
            : base()
        {
            m_outputAction = outputAction;
        }

        public OutputActionCmdDataSet()
            : base()
        {
        }

        public OutputActionEventArgs OutputAction
        {
            get { return m_outputAction; }
        }
    }

    /// <summary>
    /// Carries no data; the type itself is the command, identified by ProtoInclude 101.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class OutputActionCmdDataDelete : OutputActionCmdData
    {
        public OutputActionCmdDataDelete()
            : base()
        {
        }
    }

    [DataContract]
    [ProtoContract]
    public class OutputActionCmdDataSetEnabled : OutputActionCmdData
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly bool m_enabled;

        public OutputActionCmdDataSetEnabled(bool enabled)
            : base()
        {
            m_enabled = enabled;
        }

        public OutputActionCmdDataSetEnabled()
            : base()
        {
        }

        public bool Enabled
        {
            get { return m_enabled; }
        }
    }

    [DataContract]
    [ProtoContract]
    public class OutputActionCmdDataSetOneShot : OutputActionCmdData
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly bool m_oneShot;

        public OutputActionCmdDataSetOneShot(bool oneShot)
            : base()
        {
            m_oneShot = oneShot;
        }

        public OutputActionCmdDataSetOneShot()
            : base()
        {
        }

        public bool OneShot
        {
            get { return m_oneShot; }
        }
    }

    [DataContract]
    [ProtoContract]
    [KnownType(typeof(MidiOutputActionEventArgs))]
    [KnownType(typeof(GpioOutputActionEventArgs))]
    [KnownType(typeof(EventOutputActionEventArgs))]
    [ProtoInclude(100, typeof(MidiOutputActionEventArgs))]
    [ProtoInclude(101, typeof(GpioOutputActionEventArgs))]
    [ProtoInclude(102, typeof(EventOutputActionEventArgs))]
    public abstract class OutputActionEventArgs
    {
        /// <summary>
        /// The three flags are private fields with getters only, so only the constructors or
        /// deserialisation set them.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private bool m_armed;

        [DataMember]
        [ProtoMember(2)]
        private bool m_oneShot;

        [DataMember]
        [ProtoMember(3)]
        private bool m_hasFired;

        protected OutputActionEventArgs()
        {
        }

        /// <summary>
        /// Chains to the two-flag constructor, then sets m_hasFired; the two-flag form leaves
        /// m_hasFired false.
        /// </summary>
        protected OutputActionEventArgs(bool armed, bool oneShot, bool hasFired)
            : this(armed, oneShot)
        {
            m_hasFired = hasFired;
        }

        protected OutputActionEventArgs(bool armed, bool oneShot)
        {
            m_armed = armed;
            m_oneShot = oneShot;
        }

        public bool Armed
        {
            get { return m_armed; }
        }

        public bool OneShot
        {
            get { return m_oneShot; }
        }

        public bool HasFired
        {
            get { return m_hasFired; }
        }

        /// <summary>
        /// The base always reports valid; MidiOutputActionEventArgs overrides this to check its
        /// message.
        /// </summary>
        public virtual bool Valid
        {
            get { return true; }
        }
    }

    [DataContract]
    [ProtoContract]
    public class GpioOutputActionEventArgs : OutputActionEventArgs
    {
        /// <summary>
        /// Field number 1 here does not clash with the base's numbers 1 to 3, because protobuf-net
        /// stores each subclass's members in their own nested message under the ProtoInclude
        /// number.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly GpoCollection m_message;

        public GpioOutputActionEventArgs()
            : base()
        {
        }

        /// <summary>
        /// The enabled argument is passed to the base as the armed flag, so Armed reports it.
        /// </summary>
        public GpioOutputActionEventArgs(GpoCollection message, bool enabled, bool oneShot, bool hasFired)
            : base(enabled, oneShot, hasFired)
        {
            m_message = message;
        }

        public GpioOutputActionEventArgs(GpoCollection message, bool enabled, bool oneShot)
            : base(enabled, oneShot)
        {
            m_message = message;
        }

        public GpoCollection Message
        {
            get { return m_message; }
        }
    }

    [DataContract]
    [ProtoContract]
    public class EventOutputActionEventArgs : OutputActionEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly EventInfo m_message;

        /// <summary>
        /// Kept private, so outside code must supply a message, while serializers can still create
        /// the object before reading fields.
        /// </summary>
        private EventOutputActionEventArgs()
            : base()
        {
        }

        public EventOutputActionEventArgs(EventInfo message, bool enabled, bool oneShot, bool hasFired)
            : base(enabled, oneShot, hasFired)
        {
            m_message = message;
        }

        public EventOutputActionEventArgs(EventInfo message, bool enabled, bool oneShot)
            : base(enabled, oneShot)
        {
            m_message = message;
        }

        public EventInfo Message
        {
            get { return m_message; }
        }
    }

    [DataContract]
    [ProtoContract]
    public class MidiOutputActionEventArgs : OutputActionEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly MidiMessage m_message;

        [DataMember]
        [ProtoMember(2)]
        private readonly bool m_sendToAllChannels;

        private MidiOutputActionEventArgs()
            : base()
        {
        }

        public MidiOutputActionEventArgs(MidiMessage message, bool enabled, bool oneShot, bool hasFired,
            bool sendToAllChannels)
            : base(enabled, oneShot, hasFired)
        {
            m_message = message;
            m_sendToAllChannels = sendToAllChannels;
        }

        public MidiOutputActionEventArgs(MidiMessage message, bool enabled, bool oneShot, bool sendToAllChannels)
            : base(enabled, oneShot)
        {
            m_message = message;
            m_sendToAllChannels = sendToAllChannels;
        }

        public MidiMessage Message
        {
            get { return m_message; }
        }

        public bool SendToAllChannels
        {
            get { return m_sendToAllChannels; }
        }

        /// <summary>
        /// A missing message, or a message that reports itself invalid, makes the whole action
        /// invalid.
        /// </summary>
        public override bool Valid
        {
            get { return m_message != null && m_message.Valid; }
        }

        /// <summary>
        /// A null message prints a marker instead of throwing: with sending to all channels set and
        /// no message, the result ends "Send to all channels:True Message:[NULL MESSAGE!]".
        /// </summary>
        public override string ToString()
        {
            return "MidiOutputActionEventArgs: Send to all channels:" + m_sendToAllChannels
                + " Message:[" + (m_message == null ? "NULL MESSAGE!" : m_message.ToString()) + "]";
        }
    }
}
