/*
 * Defines serialisable output actions and the commands that act on them. Each action holds armed,
 * one-shot and has-fired flags plus a MIDI, GPIO or event payload. The commands set, delete,
 * enable, or change the one-shot mode of an action. OutputActionEventArgs and OutputActionCmdData
 * are abstract roots whose subclasses are registered with KnownType for DataContractSerializer and
 * with ProtoInclude for protobuf-net, so a field typed as the base can carry any listed subclass.
 * OutputActionCmdDataSet nests a whole OutputActionEventArgs, so the two hierarchies are
 * serialised together.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.EventLib;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;

namespace PRIRORA.NetworkTypes.OutputActionLib
{
    /// <summary>
    /// Output action whose payload is an EventInfo; it keeps the base Valid, which returns true.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventOutputActionEventArgs : OutputActionEventArgs
    {
        [DataMember(Name = "m_message"), ProtoMember(1)]
        private readonly EventInfo m_message;

        public EventInfo Message => m_message;

        /// <summary>
        /// Private so that outside code must supply a message and flags; it remains available for
        /// serialisers.
        /// </summary>
        private EventOutputActionEventArgs()
        { }

        public EventOutputActionEventArgs(EventInfo message, bool enabled, bool oneShot, bool hasFired)
            : base(enabled, oneShot, hasFired)
        {
            m_message = message;
        }

        /// <summary>
        /// This overload has no hasFired argument, so the base leaves HasFired false.
        /// </summary>
        public EventOutputActionEventArgs(EventInfo message, bool enabled, bool oneShot)
            : base(enabled, oneShot)
        {
            m_message = message;
        }
    }

    [DataContract]
    [ProtoContract]
    public class GpioOutputActionEventArgs : OutputActionEventArgs
    {
        /// <summary>
        /// Uses the same member name and tag 1 as the other subclasses' payloads. protobuf-net
        /// scopes tags to each type in a hierarchy, so the shared number does not collide.
        /// </summary>
        [DataMember(Name = "m_message"), ProtoMember(1)]
        private readonly GpoCollection m_message;

        public GpioOutputActionEventArgs()
        { }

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

        public GpoCollection Message => m_message;
    }

    [DataContract]
    [ProtoContract]
    public class MidiOutputActionEventArgs : OutputActionEventArgs
    {
        [DataMember(Name="m_message"), ProtoMember(1)]
        private readonly MidiMessage m_message;
        [DataMember(Name="m_sendToAllChannels"), ProtoMember(2)]
        private readonly bool m_sendToAllChannels;

        private MidiOutputActionEventArgs()
        { }

        public MidiOutputActionEventArgs(MidiMessage message, bool enabled, bool oneShot, bool hasFired, bool sendToAllChannels)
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

        public MidiMessage Message => m_message;

        public bool SendToAllChannels => m_sendToAllChannels;

        /// <summary>
        /// A MIDI action is valid only when it has a message and that message reports itself valid.
        /// A null message gives false rather than throwing.
        /// </summary>
        public override bool Valid
        {
            get { return m_message != null && m_message.Valid; }
        }
        public override string ToString()
        {
            // A null message is printed as "NULL MESSAGE!", so logging can call this method
            // without a null check, for example "...Send to all channels:True Message:[NULL
            // MESSAGE!]".
            return "MidiOutputActionEventArgs: Send to all channels:" + m_sendToAllChannels.ToString() + " Message:["
                + (m_message != null ? m_message.ToString() : "NULL MESSAGE!") + "]";
        }
    }

    /// <summary>
    /// Root of the commands applied to one output action. The ProtoInclude tags 100 to 103 identify
    /// the subclass on the wire and must stay stable. A new subclass needs both a KnownType entry
    /// and a ProtoInclude entry.
    /// </summary>
    [DataContract]
    [KnownType(typeof(OutputActionCmdDataSet))]
    [KnownType(typeof(OutputActionCmdDataDelete))]
    [KnownType(typeof(OutputActionCmdDataSetEnabled))]
    [KnownType(typeof(OutputActionCmdDataSetOneShot))]
    [ProtoContract]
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
        [DataMember(Name="m_outputAction"), ProtoMember(1)]
        private readonly OutputActionEventArgs m_outputAction;

        public OutputActionCmdDataSet(OutputActionEventArgs outputAction)
        {
            m_outputAction = outputAction;
        }

        public OutputActionCmdDataSet()
        { }

        public OutputActionEventArgs OutputAction => m_outputAction;
    }

    /// <summary>
    /// A command with no payload; its type alone carries the request.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class OutputActionCmdDataDelete : OutputActionCmdData
    { }

    /// <summary>
    /// Carries only the new enabled value, without the action's payload.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class OutputActionCmdDataSetEnabled : OutputActionCmdData
    {
        [DataMember(Name="m_enabled"), ProtoMember(1)]
        private readonly bool m_enabled;

        public OutputActionCmdDataSetEnabled(bool enabled)
        {
            m_enabled = enabled;
        }

        public OutputActionCmdDataSetEnabled()
        { }

        public bool Enabled => m_enabled;
    }

    [DataContract]
    [ProtoContract]
    public class OutputActionCmdDataSetOneShot : OutputActionCmdData
    {
        [DataMember(Name="m_oneShot"), ProtoMember(1)]
        private readonly bool m_oneShot;

        public OutputActionCmdDataSetOneShot(bool oneShot)
        {
            m_oneShot = oneShot;
        }

        public OutputActionCmdDataSetOneShot()
        { }

        public bool OneShot => m_oneShot;
    }

    /// <summary>
    /// State shared by every output action. The subclass tags start at 100, above the base's own
    /// member tags 1 to 3, which keeps the two ranges apart.
    /// </summary>
    [DataContract]
    [KnownType(typeof(MidiOutputActionEventArgs))]
    [KnownType(typeof(GpioOutputActionEventArgs))]
    [KnownType(typeof(EventOutputActionEventArgs))]
    [ProtoContract]
    [ProtoInclude(100, typeof(MidiOutputActionEventArgs))]
    [ProtoInclude(101, typeof(GpioOutputActionEventArgs))]
    [ProtoInclude(102, typeof(EventOutputActionEventArgs))]
    public abstract class OutputActionEventArgs
    {
        [DataMember(Name="m_armed"), ProtoMember(1)]
        private bool m_armed;

        [DataMember(Name="m_oneShot"), ProtoMember(2)]
        private bool m_oneShot;

        [DataMember(Name = "m_hasFired"), ProtoMember(3)]
        private bool m_hasFired;

        protected OutputActionEventArgs()
        {}

        /// <summary>
        /// Passes armed and oneShot to the two-argument constructor and then sets hasFired, so both
        /// paths assign the shared fields the same way.
        /// </summary>
        protected OutputActionEventArgs(bool armed, bool oneShot, bool hasFired)
            : this(armed, oneShot)
        {
            m_hasFired = hasFired;
        }

        /// <summary>
        /// Subclasses pass their enabled argument in as armed, so Armed returns what they call
        /// enabled. HasFired stays false here.
        /// </summary>
        protected OutputActionEventArgs(bool armed, bool oneShot)
        {
            m_armed = armed;
            m_oneShot = oneShot;
        }

        public bool Armed => m_armed;

        public bool OneShot => m_oneShot;

        public bool HasFired => m_hasFired;

        /// <summary>
        /// Defaults to true; of the shown subclasses, only the MIDI one narrows it.
        /// </summary>
        public virtual bool Valid => true;
    }
}
