using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.MidiUtilsLib
{
    public abstract class MidiMessage
    {
        private readonly MidiMsgId m_MidiMessageId;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="messageId">The kind of MIDI message, defined in MidiMsgId.</param>
        protected MidiMessage(MidiMsgId messageId)
        {
            m_MidiMessageId = messageId;
        }

        /// <summary>
        ///     Corresponds to the MidiMsgId enum, specifying the message kind.
        /// </summary>
        public MidiMsgId MessageId
        {
            get { return m_MidiMessageId; }
        }

        /// <summary>
        ///     Convert object instance to a binary byte array.
        /// </summary>
        /// <returns>byte array.</returns>
        public abstract byte[] ToBinary();
    }

    /// <summary>
    ///     Abstract MidiMessage class.
    /// </summary>
    public abstract class ChannelMessage : MidiMessage
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="messageId">
        ///     The kind of MIDI message, defined in MidiMsgId.
        ///     The MIDI channel is specified by the low-order four bits of
        ///     the first byte of the MIDI protocol message, and is zero-based.
        /// </param>
        /// <param name="channel">The MIDI channel for the message.</param>
        protected ChannelMessage(MidiMsgId messageId, int channel)
            : base(messageId)
        {
            Channel = channel;
        }

        /// <summary>
        ///     The MIDI channel for the message.
        /// </summary>
        protected int Channel { get; set; }

        /// <summary>
        /// The status byte is built by OR-ing the command code with the channel; a channel above 15
        /// would corrupt the command bits.
        /// </summary>
        protected int MsgIdPlusMidiChan
        {
            // For example, NoteOn 0x90 on channel 3 gives 0x93.
            get { return MessageId.MidiMsgCode() | Channel; }
        }
    }

    /// <summary>
    ///     Represents various low level channel messages.
    /// </summary>
    public class NoteOffMessage : ChannelMessage
    {
        /// <summary>
        /// The note and velocity are not range-checked here; MakeChannelMessageByteArray truncates
        /// each value to a byte.
        /// </summary>
        private readonly int m_Data1;
        private readonly int m_Data2;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="channel">The MIDI channel for the message.</param>
        /// <param name="note">The MIDI note number: [0, 127]</param>
        /// <param name="velocity">The MIDI velocity: [0, 127]</param>
        public NoteOffMessage(int channel, int note, int velocity)
            : base(MidiMsgId.NoteOff, channel)
        {
            m_Data1 = note;
            m_Data2 = velocity;
        }

        /// <summary>
        ///     Get byte representation of MIDI message. For Note Off message.
        /// </summary>
        /// <returns>byte array to send.</returns>
        public override byte[] ToBinary()
        {
            return MidiUtils.MakeChannelMessageByteArray(MsgIdPlusMidiChan, m_Data1, m_Data2);
        }

        public override string ToString()
        {
            return string.Format("Note Off: Chan {0} Note 0x{1:X} Velocity 0x{2:X}", Channel, m_Data1, m_Data2);
        }
    }

    /// <summary>
    ///     Represents various low level channel messages.
    /// </summary>
    public class NoteOnMessage : ChannelMessage
    {
        private readonly int m_Data1;
        private readonly int m_Data2;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="channel">The MIDI channel for the message.</param>
        /// <param name="note">The MIDI note number: [0, 127]</param>
        /// <param name="velocity">The MIDI velocity: [0, 127]</param>
        public NoteOnMessage(int channel, int note, int velocity)
            : base(MidiMsgId.NoteOn, channel)
        {
            m_Data1 = note;
            m_Data2 = velocity;
        }

        /// <summary>
        ///     Get byte representation of MIDI message. For Note On message.
        /// </summary>
        /// <returns>byte array to send.</returns>
        public override byte[] ToBinary()
        {
            return MidiUtils.MakeChannelMessageByteArray(MsgIdPlusMidiChan, m_Data1, m_Data2);
        }

        public override string ToString()
        {
            return string.Format("Note On: Chan {0} Note 0x{1:X} Velocity 0x{2:X}", Channel, m_Data1, m_Data2);
        }
    }

    /// <summary>
    ///     Polyphonic Aftertouch Message
    /// </summary>
    public class AfterTouchMessage : ChannelMessage
    {
        private readonly int m_Note;
        private readonly int m_Pressure;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="channel">The MIDI channel for the message.</param>
        /// <param name="note">The MIDI note number.</param>
        /// <param name="pressure">The pressure value.</param>
        public AfterTouchMessage(int channel, int note, int pressure)
            : base(MidiMsgId.AfterTouch, channel)
        {
            m_Note = note;
            m_Pressure = pressure;
        }

        public override byte[] ToBinary()
        {
            return MidiUtils.MakeChannelMessageByteArray(MsgIdPlusMidiChan, m_Note, m_Pressure);
        }

        public override string ToString()
        {
            return string.Format("AfterTouch: Chan {0} Note 0x{1:X} Pressure 0x{2:X}", Channel, m_Note, m_Pressure);
        }
    }

    public class ControlChangeMessage : ChannelMessage
    {
        private readonly int m_Data1;
        private readonly int m_Data2;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="channel">The MIDI channel for the message.</param>
        /// <param name="controller">The controller, 0 - 127 inclusive</param>
        /// <param name="value">The value, 0 - 127 inclusive.</param>
        public ControlChangeMessage(int channel, int controller, int value)
            : base(MidiMsgId.Controller, channel)
        {
            m_Data1 = controller;
            m_Data2 = value;
        }

        // Implementation of MidiMessage virtual function.
        public override byte[] ToBinary()
        {
            return MidiUtils.MakeChannelMessageByteArray(MsgIdPlusMidiChan, m_Data1, m_Data2);
        }

        /// <summary>
        ///     Test equality with another ControllerMessage.
        /// </summary>
        /// <param name="obj">ControllerMessage to test.</param>
        /// <returns>true if equal. false if not.</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type match keeps equality symmetric if a subclass is ever compared.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals(obj as ControlChangeMessage);
        }

        /// <summary>
        ///     Test equality with another ControllerMessage.
        /// </summary>
        /// <param name="other">ControllerMessage to test.</param>
        /// <returns>True if equal. False if not.</returns>
        public bool Equals(ControlChangeMessage other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            return m_Data1 == other.m_Data1 &&
                   m_Data2 == other.m_Data2 &&
                   Channel == other.Channel;
        }

        /// <summary>
        ///     Gets hash code for this ControllerMessage.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // This hash covers the same three fields as Equals, so equal messages hash equally;
            // unchecked lets the multiply wrap.
            unchecked
            {
                var result = 0;
                result = (result * 397) ^ Channel;
                result = (result * 397) ^ m_Data1;
                result = (result * 397) ^ m_Data2;
                return result;
            }
        }

        /// <summary>
        ///     ToString override.
        /// </summary>
        /// <returns>String respresentation.</returns>
        public override string ToString()
        {
            // Invariant culture keeps the hex output independent of the current locale.
            return "Controller: (chan: 0x" + Channel.ToString("X", System.Globalization.CultureInfo.InvariantCulture) + ", ctrl: 0x" + m_Data1.ToString("X", System.Globalization.CultureInfo.InvariantCulture) + ", value: 0x" +
                   m_Data2.ToString("X", System.Globalization.CultureInfo.InvariantCulture) + ")";
        }
    }

    public class ChannelPressureMessage : ChannelMessage
    {
        private readonly int m_ChannelPressure;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="channel">The MIDI channel for the message.</param>
        /// <param name="value">The channel pressure value, 0 - 127</param>
        public ChannelPressureMessage(int channel, int value)
            : base(MidiMsgId.ChannelPressure, channel)
        {
            m_ChannelPressure = value;
        }

        public override byte[] ToBinary()
        {
            // No data2 is passed, so in MIDI 1.0 form this is a 2-byte message; in packet form
            // data2 becomes 0.
            return MidiUtils.MakeChannelMessageByteArray(MsgIdPlusMidiChan, m_ChannelPressure);
        }

        /// <summary>
        ///     Test equality with another ChannelPressureMessage.
        /// </summary>
        /// <param name="obj">ChannelPressureMessage to test.</param>
        /// <returns>True if equal. False if not.</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals(obj as ChannelPressureMessage);
        }

        /// <summary>
        ///     Test equality with another ChannelPressureMessage.
        /// </summary>
        /// <param name="other">ChannelPressureMessage to test.</param>
        /// <returns>True if equal. False if not.</returns>
        public bool Equals(ChannelPressureMessage other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            return m_ChannelPressure == other.m_ChannelPressure &&
                   Channel == other.Channel;
        }

        /// <summary>
        ///     Gets hash code for this ChannelPressureMessage.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                var result = 0;
                result = (result * 397) ^ Channel;
                result = (result * 397) ^ m_ChannelPressure;
                return result;
            }
        }

        /// <summary>
        ///     ToString override.
        /// </summary>
        /// <returns>String respresentation.</returns>
        public override string ToString()
        {
            return string.Format("Chan Pressure: Chan {0} Value 0x{1:X}", Channel, m_ChannelPressure);
        }
    }

    public class PitchWheelMessage : ChannelMessage
    {
        /// <summary>
        /// Data1 goes out first, so it must carry the low 7 bits and data2 the high 7 bits.
        /// </summary>
        private readonly int m_Data1;
        private readonly int m_Data2;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="channel">The MIDI channel for the message.</param>
        /// <param name="controller">Lower 7 bits of 14 bit pitch value.</param>
        /// <param name="value">Higher 7 bits of 14 bit pitch value.</param>
        public PitchWheelMessage(int channel, int controller, int value)
            : base(MidiMsgId.PitchWheel, channel)
        {
            m_Data1 = controller;
            m_Data2 = value;
        }

        /// <summary>
        ///     Implementation of MidiMessage virtual function.
        /// </summary>
        /// <returns>Binary byte array.</returns>
        public override byte[] ToBinary()
        {
            return MidiUtils.MakeChannelMessageByteArray(MsgIdPlusMidiChan, m_Data1, m_Data2);
        }

        /// <summary>
        ///     Test equality with another PitchController.
        /// </summary>
        /// <param name="obj">PitchController to test.</param>
        /// <returns>True if equal. False if not.</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals(obj as PitchWheelMessage);
        }

        /// <summary>
        ///     Test equality with another PitchController.
        /// </summary>
        /// <param name="other">PitchController to test.</param>
        /// <returns>True if equal. False if not.</returns>
        public bool Equals(PitchWheelMessage other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            return m_Data1 == other.m_Data1 &&
                   m_Data2 == other.m_Data2 &&
                   Channel == other.Channel;
        }

        /// <summary>
        ///     Gets hash code for this PitchController.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                var result = 0;
                result = (result * 397) ^ Channel;
                result = (result * 397) ^ m_Data1;
                result = (result * 397) ^ m_Data2;
                return result;
            }
        }

        public override string ToString()
        {
            return string.Format("Pitch Wheel: Chan {0} Controller 0x{1:X} Value 0x{2:X}", Channel, m_Data1, m_Data2);
        }
    }

    /// <summary>
    /// Payload excludes the 0xF0 and 0xF7 framing bytes; subclasses supply ToBinary.
    /// </summary>
    public abstract class DawSysExMessage : MidiMessage
    {
        // System exclusive specific
        private readonly List<byte> m_Payload;
        private readonly byte m_SysExMessageId;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="sysExPayload">Byte array of load data. First byte should be manufacturer ID.</param>
        protected DawSysExMessage(byte[] sysExPayload, byte sysExMessageId)
            : base(MidiMsgId.Sysex)
        {
            // Don't include SysEx status byte or EOX status byte.
            m_Payload = sysExPayload.ToList();
            m_SysExMessageId = sysExMessageId;
        }

        protected List<byte> Payload
        {
            get { return m_Payload; }
        }

        protected byte SysExMessageId
        {
            get { return m_SysExMessageId; }
        }

        /// <summary>
        ///     Test equality with another SysEx message.
        /// </summary>
        /// <param name="obj">Object to test.</param>
        /// <returns>True if equal. False if not.</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals(obj as DawSysExMessage);
        }

        /// <summary>
        ///     Test equality with another SysEx message.
        /// </summary>
        /// <param name="other">Object to test.</param>
        /// <returns>True if equal. False if not.</returns>
        public bool Equals(DawSysExMessage other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            // Only the payload is compared; SysExMessageId plays no part in equality.
            return Payload.SequenceEqual(other.Payload);
        }

        /// <summary>
        ///     Returns hash code for message.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // The loop never mixes in the payload bytes, so every payload hashes to 0. This still
            // agrees with Equals, but all SysEx messages collide in a hash table.
            unchecked
            {
                var hashCode = 0;
                foreach (var datagram in Payload)
                {
                    hashCode = (hashCode * 397) ^ hashCode;
                }

                return hashCode;
            }
        }

        /// <summary>
        ///     Create a string representation of the instance.
        /// </summary>
        /// <returns>String representing SysEx message.</returns>
        public override string ToString()
        {
            var str = Payload.Select(nn => " " + nn.ToString("X", System.Globalization.CultureInfo.InvariantCulture));
            return string.Format("SysEx: Length {0} [{1} ]", Payload.Count, string.Concat(str));
        }
    }

    /// <summary>
    /// This is a pseudo-message that exists only inside a MidiSequence to request a pause in
    /// TxMidiSequence; it has no wire form.
    /// </summary>
    public class PriroraMidiTxDelayMessage : MidiMessage
    {
        // MIDI delay specific
        private readonly int m_MsDelay;

        public PriroraMidiTxDelayMessage(int msDelay)
            : base(MidiMsgId.PriroraTxDelay)
        {
            m_MsDelay = msDelay;
        }

        public int DelayDuration
        {
            get { return m_MsDelay; }
        }

        /// <summary>
        ///     Convert object instance to a binary byte array.
        /// </summary>
        /// <returns>Empty byte array, because this message can't be sent over a MIDI port.</returns>
        public override byte[] ToBinary()
        {
            PriroraAssert.Assert(false, "PriroraMidiTxDelayMessage shouldn't be sent");
            // The shared empty array is returned so a stray call adds no bytes to an output
            // buffer.
            return m_Empty;
        }

        /// <summary>
        ///     Create a string representation of the instance.
        /// </summary>
        /// <returns>String representing the delay message.</returns>
        public override string ToString()
        {
            return string.Format("MIDI TX Delay {0}ms", DelayDuration);
        }

        private static readonly byte[] m_Empty = {};
    }
}
