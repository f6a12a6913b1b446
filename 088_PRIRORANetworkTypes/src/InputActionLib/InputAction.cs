/*
 * Defines the serializable data for input actions: an abstract event-args base holding armed,
 * one-shot and has-fired flags, with subclasses that carry a GpiCollection, a MIDI message or a
 * timecode as the trigger. It also defines command-data classes that set or delete an action,
 * enable it, or change its one-shot flag. KnownType lists let DataContractSerializer accept each
 * subclass where the abstract base is declared, and ProtoInclude tags 100 to 103 mark which
 * subclass protobuf-net writes. Each subclass numbers its own members from 1, because protobuf-net
 * stores a subclass's fields in a nested message separate from the base's.
 */
using System;
using System.Runtime.Serialization;

using ProtoBuf;

using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.NetworkTypes.InputActionLib
{
    #region Gpio Input Action

    /// <summary>
    /// Input action triggered by a GpiCollection of edge readings.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public sealed class GpioInputActionEventArgs : InputActionEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly GpiCollection m_message;

        public GpiCollection Message
        {
            get { return m_message; }
        }

        public GpioInputActionEventArgs()
            : base()
        {
        }

        /// <summary>
        /// The enabled argument becomes the base class's Armed flag.
        /// </summary>
        public GpioInputActionEventArgs(GpiCollection message, bool enabled, bool oneShot, bool hasFired)
            : base(enabled, oneShot, hasFired)
        {
            this.m_message = message;
        }

        public GpioInputActionEventArgs(GpiCollection message, bool enabled, bool oneShot)
            : base(enabled, oneShot)
        {
            this.m_message = message;
        }
    }

    #endregion Gpio Input Action

    #region Input Action Cmd datas

    /// <summary>
    /// Base class of the command payloads; the include tags identify the concrete command on the
    /// wire, so each must stay unique and unchanged.
    /// </summary>
    [KnownType(typeof(InputActionCmdDataSet))]
    [KnownType(typeof(InputActionCmdDataDelete))]
    [KnownType(typeof(InputActionCmdDataSetEnabled))]
    [KnownType(typeof(InputActionCmdDataSetOneShot))]
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(InputActionCmdDataSet))]
    [ProtoInclude(101, typeof(InputActionCmdDataDelete))]
    [ProtoInclude(102, typeof(InputActionCmdDataSetEnabled))]
    [ProtoInclude(103, typeof(InputActionCmdDataSetOneShot))]
    public abstract class InputActionCmdData
    {
        protected InputActionCmdData()
        {
        }
    }

    /// <summary>
    /// Carries a complete action definition to store.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class InputActionCmdDataSet : InputActionCmdData
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly InputActionEventArgs m_inputAction;

        public InputActionCmdDataSet(InputActionEventArgs inputAction)
        {
            this.m_inputAction = inputAction;
        }

        public InputActionCmdDataSet()
        {
        }

        public InputActionEventArgs InputAction
        {
            get { return m_inputAction; }
        }
    }

    /// <summary>
    /// Carries no data; the type itself is the command.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class InputActionCmdDataDelete : InputActionCmdData
    { }

    [DataContract]
    [ProtoContract]
    public class InputActionCmdDataSetEnabled : InputActionCmdData
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly bool m_enabled;

        public InputActionCmdDataSetEnabled(bool enabled)
        {
            this.m_enabled = enabled;
        }

        /// <summary>
        /// For serializers; Enabled stays false until a serializer sets it.
        /// </summary>
        public InputActionCmdDataSetEnabled()
        {
        }

        public bool Enabled
        {
            get { return m_enabled; }
        }
    }

    [DataContract]
    [ProtoContract]
    public class InputActionCmdDataSetOneShot : InputActionCmdData
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly bool m_oneShot;

        public InputActionCmdDataSetOneShot(bool oneShot)
        {
            this.m_oneShot = oneShot;
        }

        /// <summary>
        /// For serializers; OneShot stays false until a serializer sets it.
        /// </summary>
        public InputActionCmdDataSetOneShot()
        {
        }

        public bool OneShot
        {
            get { return m_oneShot; }
        }
    }

    #endregion Input Action Cmd datas

    #region Input Action Event Args

    /// <summary>
    /// The include tags select the concrete event-args subclass on the wire, so each must stay
    /// unique and unchanged.
    /// </summary>
    [KnownType(typeof(TimecodeInputActionEventArgs))]
    [KnownType(typeof(MidiInputActionEventArgs))]
    [KnownType(typeof(GpioInputActionEventArgs))]
    [KnownType(typeof(EventInputActionEventArgs))]
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(TimecodeInputActionEventArgs))]
    [ProtoInclude(101, typeof(MidiInputActionEventArgs))]
    [ProtoInclude(102, typeof(GpioInputActionEventArgs))]
    [ProtoInclude(103, typeof(EventInputActionEventArgs))]
    public abstract class InputActionEventArgs
    {
        /// <summary>
        /// These flags are set only by the constructors or by deserialization, since the properties
        /// have no setters.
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

        protected InputActionEventArgs()
        {
        }

        /// <summary>
        /// Chains to the two-flag constructor and then sets HasFired; the two-flag form alone
        /// leaves HasFired false.
        /// </summary>
        protected InputActionEventArgs(bool armed, bool oneShot, bool hasFired)
            : this(armed, oneShot)
        {
            this.m_hasFired = hasFired;
        }

        protected InputActionEventArgs(bool armed, bool oneShot)
        {
            this.m_armed = armed;
            this.m_oneShot = oneShot;
        }

        public bool Armed
        {
            get
            {
                return m_armed;
            }
        }

        public bool OneShot
        {
            get
            {
                return m_oneShot;
            }
        }

        public bool HasFired
        {
            get
            {
                return m_hasFired;
            }
        }

        /// <summary>
        /// Returns true unless a subclass overrides it; the MIDI subclass also requires a message.
        /// </summary>
        public virtual bool Valid
        {
            get
            {
                return true;
            }
        }
    }

    #endregion Input Action Event Args

    #region Midi Input Action

    [DataContract]
    [ProtoContract]
    public sealed class MidiInputActionEventArgs : InputActionEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly MidiLib.MidiMessage m_message;

        [DataMember]
        [ProtoMember(2)]
        private readonly bool m_respondToAllChannels;

        public MidiLib.MidiMessage Message
        {
            get { return m_message; }
        }

        public bool RespondToAllChannels
        {
            get { return m_respondToAllChannels; }
        }

        public MidiInputActionEventArgs()
            : base()
        {
        }

        /// <summary>
        /// The enabled argument becomes the base class's Armed flag.
        /// </summary>
        public MidiInputActionEventArgs(MidiLib.MidiMessage message, bool enabled, bool oneShot, bool hasFired, bool respondToAllChannels)
            : base(enabled, oneShot, hasFired)
        {
            this.m_message = message;
            this.m_respondToAllChannels = respondToAllChannels;
        }

        public MidiInputActionEventArgs(MidiLib.MidiMessage message, bool enabled, bool oneShot, bool respondToAllChannels)
            : base(enabled, oneShot)
        {
            this.m_message = message;
            this.m_respondToAllChannels = respondToAllChannels;
        }

        /// <summary>
        /// False when the message is null or reports itself invalid.
        /// </summary>
        public override bool Valid
        {
            get
            {
                return m_message != null && m_message.Valid;
            }
        }

        /// <summary>
        /// Writes NULL MESSAGE! in place of a missing message instead of throwing.
        /// </summary>
        public override string ToString()
        {
            return "MidiInputActionEventArgs: Respond to all channels:" + m_respondToAllChannels + " Message:[" + ((m_message != null) ? m_message.ToString() : "NULL MESSAGE!") + "]";
        }
    }

    #endregion Midi Input Action

    #region Timecode Input Action

    [DataContract]
    [ProtoContract]
    public sealed class TimecodeInputActionEventArgs : InputActionEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly TimecodeLib.Timecode m_timecode;

        public TimecodeLib.Timecode Timecode
        {
            get { return m_timecode; }
        }

        public TimecodeInputActionEventArgs()
            : base()
        {
        }

        public TimecodeInputActionEventArgs(TimecodeLib.Timecode timecode, bool armed, bool oneShot, bool hasFired)
            : base(armed, oneShot, hasFired)
        {
            this.m_timecode = timecode;
        }

        /// <summary>
        /// oneShot defaults to false, and HasFired stays false.
        /// </summary>
        public TimecodeInputActionEventArgs(TimecodeLib.Timecode timecode, bool armed, bool oneShot = false)
            : base(armed, oneShot)
        {
            this.m_timecode = timecode;
        }
    }

    #endregion Timecode Input Action
}
