/*
 * Represents one MIDI message as a raw byte array: a status byte whose upper nibble is the command
 * and lower nibble the channel, followed by data bytes. The static Build methods check their
 * ranges and return null on bad input rather than throwing. BuildFromRawBytes checks length
 * against s_messageLengths and then sends the data bytes through those same builders, so parsed
 * and built messages obey the same rules. Accessors read fixed byte positions and throw
 * InvalidOperationException when the command has no such field. Equality, hashing and ordering all
 * work on the byte content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;

namespace PRIRORA.NetworkTypes.MidiLib
{
    [DataContract]
    [ProtoContract]
    public class MidiMessage : IInputActionData, IOutputActionData, IComparable
    {
        /// <summary>
        /// Yields the single value 1 on every enumeration.
        /// </summary>
        public IEnumerable<int> Numbers
        {
            get
            {
                yield return 1;
            }
        }

        /// <summary>
        /// Channel commands hold an upper-nibble value with a zero channel nibble. System and
        /// SystemReset are matched first as whole status bytes by GetCommandFromStatusByte.
        /// </summary>
        public enum Command : byte
        {
            NoteOff = 0x80,
            NoteOn = 0x90,
            PolyKeyPressure = 0xA0,
            ControlChange = 0xB0,
            ProgramChange = 0xC0,
            ChannelPressure = 0xD0,
            PitchBend = 0xE0,
            System = 0xF0,
            SystemReset = 0xFF
        }

        /// <summary>
        /// Controller numbers that a ControlChange carries at byte 1 for the two channel mode
        /// checks, IsControlChangeAllSoundOff and IsControlChangeAllNotesOff.
        /// </summary>
        public enum ChannelMode : byte
        {
            AllSoundOff = 0x78,
            AllNotesOff = 0x7B
        }

        /// <summary>
        ///     Range = C-1 - G9
        /// </summary>
        public const byte MinMidiNote = 0;

        public const byte MaxMidiNote = 127;

        public const byte MinVelocity = 0;

        public const byte MinOnVelocity = 1;

        public const byte MaxVelocity = 127;

        public const byte MinProgram = 0x00;

        public const byte MaxProgram = 0x7F;

        public const byte MaxPressure = 0x7F;

        public const byte MaxControllerNumber = 0x7F;

        public const byte MaxControllerValue = 0x7F;

        public const byte MinChannel = 0;

        public const byte MaxChannel = 15;

        /// <summary>
        /// Length that GetMessageLengthForCommand reports for a command with no entry in
        /// s_messageLengths.
        /// </summary>
        public const byte LengthOfUnsupportedMessage = 0;
        public const byte NoteOffMessageLength = 3;
        public const byte NoteOnMessageLength = 3;
        public const byte PolyKeyPressureMessageLength = 3;
        public const byte ControlChangeMessageLength = 3;
        public const byte ProgramChangeMessageLength = 2;
        public const byte ChannelPressureMessageLength = 2;
        public const byte PitchBendMessageLength = 3;
        /// <summary>
        /// System messages vary in length, so this is only a lower bound: the status byte plus the
        /// one ID byte that BuildFromRawBytes reads at index 1.
        /// </summary>
        public const byte MinimumSystemMessageLength = 2;

        public const byte SystemResetMessageLength = 0x01;

        /// <summary>
        /// A status byte splits into a command nibble and a channel nibble. Data bytes keep only
        /// their low seven bits, since MIDI data bytes never set the top bit.
        /// </summary>
        const byte StatusByteCommandNibbleMask = 0xF0;
        const byte StatusByteChannelNibbleMask = 0xF;
        const byte DataByteMask = 0x7F;

        const int StatusByteIndex = 0;

        const int NoteNumberDataByteIndex = 1;
        const int ProgramDataByteIndex = 1;
        const int ControllerNumberDataByteIndex = 1;
        const int VelocityDataByteIndex = 2;
        const int PolyKeyPressureDataByteIndex = 2;
        const int ControllerValueDataByteIndex = 2;
        const int ChannelPressureDataByteIndex = 1;

        /// <summary>
        /// Holds the whole message state and is the only serialized member. Index 0 is the status
        /// byte and the rest are data bytes, so command, channel and every data accessor derive
        /// from this array.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        byte[] m_message;

        /// <summary>
        /// Every Command value as its byte, used by IsValidStatusByte.
        /// </summary>
        static readonly byte[] s_commandBytes = Enum.GetValues(typeof(Command)).Cast<byte>().ToArray();

        /// <summary>
        /// Expected total length per command, status byte included. For System it is a minimum;
        /// BuildFromRawBytes and IsMessageValid accept any longer system message.
        /// </summary>
        static readonly Dictionary<Command, byte> s_messageLengths = new Dictionary<Command, byte>
        {
            {Command.NoteOff, NoteOffMessageLength},
            {Command.NoteOn, NoteOnMessageLength},
            {Command.PolyKeyPressure, PolyKeyPressureMessageLength},
            {Command.ControlChange, ControlChangeMessageLength},
            {Command.ProgramChange, ProgramChangeMessageLength},
            {Command.ChannelPressure, ChannelPressureMessageLength},
            {Command.PitchBend, PitchBendMessageLength},
            {Command.System, MinimumSystemMessageLength},
            {Command.SystemReset, SystemResetMessageLength}
        };

        static readonly Command[] s_noteBasedCommands =
        {
            Command.NoteOff, Command.NoteOn, Command.PolyKeyPressure
        };

        /// <summary>
        /// This leaves an empty message, for which Valid is false; accessors that read byte 0 need
        /// a non-empty array.
        /// </summary>
        private MidiMessage()
        {
            m_message = Array.Empty<byte>();
        }

        /// <summary>
        /// Keeps the given array without copying; every caller in this class passes a newly built
        /// one.
        /// </summary>
        private MidiMessage(byte[] data)
        {
            m_message = data;
        }

        /// <summary>
        ///     Returns a deep clone of received message.
        /// </summary>
        public byte[] Message => (byte[]) m_message.Clone();

        public static IEnumerable<Command> NoteBasedCommands => s_noteBasedCommands;

        public static bool IsValidChannel(int channel)
        {
            return ((channel >= MinChannel) && (channel <= MaxChannel));
        }

        public static bool IsValidNote(int note)
        {
            return ((note >= MinMidiNote) && (note <= MaxMidiNote));
        }

        public static bool IsValidVelocity(int velocity)
        {
            return ((velocity >= MinVelocity) && (velocity <= MaxVelocity));
        }

        public static bool IsValidProgram(int program)
        {
            return ((program >= MinProgram) && (program <= MaxProgram));
        }

        public static  bool IsValidStatusByte(byte possibleStatusByte)
        {
            // This accepts a byte that equals a Command value or whose upper nibble is one. So
            // 0x9A passes through NoteOn's 0x90, while a data byte such as 0x40 fails, because no
            // command has an upper nibble from 0x00 to 0x70.
            int command = possibleStatusByte & StatusByteCommandNibbleMask;

            return s_commandBytes.Any(supportedCommand => possibleStatusByte == supportedCommand || command == supportedCommand);
        }

        /// <summary>
        /// System reports its minimum of 2 and SystemReset reports 1. A status byte with no entry
        /// sets length to 0 and returns false.
        /// </summary>
        public static bool GetMessageLengthForCommand(byte statusByte, out byte length)
        {
            Command command = GetCommandFromStatusByte(statusByte);

            if (s_messageLengths.ContainsKey(command))
            {
                length = s_messageLengths[command];
                return true;
            }

            length = LengthOfUnsupportedMessage;
            return false;
        }

        /// <summary>
        /// The channel is masked to its low four bits, so channel 17 gives the same byte as channel
        /// 1. The Build methods check the channel range first; CloneOnChannel does not.
        /// </summary>
        static byte BuildStatusByte(Command command, int channel)
        {
            return (byte) (((byte) command) |
                           ((channel) & StatusByteChannelNibbleMask));
        }

        public static MidiMessage BuildFromRawBytes(byte[] data)
        {
            if (data == null || data.Length == 0) return null;
            // SystemReset is a single byte, so it is accepted before the length check, and any
            // bytes after it are ignored.
            if (data[0] == (byte) Command.SystemReset) return BuildSystemReset(); // special case byte 1 = statusbyte

            if (data.Length < 2) return null; //STATUSBYTE + 1 other..must be at least 3 to be data.. but we'll be tolerant here.
            
            byte status = data[StatusByteIndex];
            Command command = GetCommandFromStatusByte(status);
            // An upper nibble that is not a Command, such as 0x40 from a data byte, casts to an
            // unnamed value and is rejected here.
            if (!s_messageLengths.ContainsKey(command)) return null;
            if (command == Command.System)
            {
                if (data.Length < 2) return null;
            }
            else
            {
                // Channel messages must match their length exactly, so a NoteOn of two or four
                // bytes gives null.
                if (data.Length != s_messageLengths[command]) return null;
            }

            int channel = status & StatusByteChannelNibbleMask;
            // The builders check data ranges again, so a note byte of 0x80 still yields null.
            // Pitch bend and system bytes are masked to seven bits instead of being rejected.
            switch (command)
            {
                case Command.NoteOff:
                    return BuildNoteOff(channel, data[NoteNumberDataByteIndex], data[VelocityDataByteIndex]);
                case Command.NoteOn:
                    return BuildNoteOn(channel, data[NoteNumberDataByteIndex], data[VelocityDataByteIndex]);
                case Command.PolyKeyPressure:
                    return BuildPolyKeyPressure(channel, data[NoteNumberDataByteIndex], data[VelocityDataByteIndex]);
                case Command.ControlChange:
                    return BuildControlChange(channel, data[ControllerNumberDataByteIndex],
                        data[ControllerValueDataByteIndex]);
                case Command.ProgramChange:
                    return BuildProgramChange(channel, data[ProgramDataByteIndex]);
                case Command.ChannelPressure:
                    return BuildChannelPressure(channel, data[ChannelPressureDataByteIndex]);
                case Command.PitchBend:
                    return BuildPitchBend(channel, data[1], data[2]);
                // The status byte's low nibble is dropped, because BuildSystem always writes 0xF0:
                // the bytes 0xF8 0x01 come back as 0xF0 0x01. data[1] becomes the manufacturer ID
                // and the rest becomes the payload.
                case Command.System:
                    byte[] payload = new byte[data.Length - 2];
                    Array.Copy(data, 2, payload, 0, data.Length - 2);
                    return BuildSystem(data[1], payload);
                default:
                    throw new ArgumentOutOfRangeException("data");
            }
        }

        /// <summary>
        /// Applies the same length rules as BuildFromRawBytes but not the data byte ranges, so a
        /// 3-byte NoteOn whose note byte is above 127 still counts as valid here.
        /// </summary>
        static bool IsMessageValid(byte[] data)
        {
            if (data == null || data.Length == 0) return false; // not possible from our C# code
            if (data[0] == (byte) Command.SystemReset) return true; // special case byte 1 = statusbyte
            if (data.Length < 2) return false;
            bool valid = false;
            Command c = GetCommandFromStatusByte(data[StatusByteIndex]);
            byte length;
            if (s_messageLengths.TryGetValue(c, out length))
            {
                if (c == Command.System)
                {
                    valid = data.Length >= length;
                }
                else
                {
                    valid = data.Length == length;
                }
            }
            return valid;
        }

        public bool Valid => IsMessageValid(m_message);

        /// <summary>
        /// Note and velocity are bytes, so each check only has to reject values above 127; any
        /// failed check, the channel included, gives null.
        /// </summary>
        public static MidiMessage BuildNoteOff(int channel, byte note, byte velocity)
        {
            if (!IsValidChannel(channel) || !IsValidNote(note) || !IsValidVelocity(velocity)) return null;

            return new MidiMessage(new[]
            {
                BuildStatusByte(Command.NoteOff, channel),
                note,
                velocity
            });
        }

        public static MidiMessage BuildNoteOn(int channel, byte note, byte velocity)
        {
            if (!IsValidChannel(channel) || !IsValidNote(note) || !IsValidVelocity(velocity)) return null;

            return new MidiMessage(new[]
            {
                BuildStatusByte(Command.NoteOn, channel),
                note,
                velocity
            });
        }

        public static MidiMessage BuildPolyKeyPressure(int channel, byte note, byte pressure)
        {
            if (!IsValidChannel(channel) || !IsValidNote(note) || pressure > MaxPressure) return null;

            return new MidiMessage(new[]
            {
                BuildStatusByte(Command.PolyKeyPressure, channel),
                note,
                pressure
            });
        }

        public static MidiMessage BuildControlChange(int channel, byte control, byte value)
        {
            if (!IsValidChannel(channel) || control > MaxControllerNumber || value > MaxControllerValue) return null;

            return new MidiMessage(new[]
            {
                BuildStatusByte(Command.ControlChange, channel),
                control,
                value
            });
        }

        /// <summary>
        /// The command check runs before IsMessageValid, and the validity check makes sure byte 1
        /// exists before it is read.
        /// </summary>
        public bool IsControlChangeAllSoundOff()
        {
            if (GetCommand() != Command.ControlChange)
                return false;

            if (!IsMessageValid(m_message))
                return false;

            return m_message[1] == (int) ChannelMode.AllSoundOff;
        }

        public bool IsControlChangeAllNotesOff()
        {
            if (GetCommand() != Command.ControlChange)
                return false;

            if (!IsMessageValid(m_message))
                return false;

            return m_message[1] == (int) ChannelMode.AllNotesOff;
        }

        public static MidiMessage BuildProgramChange(int channel, byte program)
        {
            if (!IsValidChannel(channel) || !IsValidProgram(program)) return null;
            return new MidiMessage(new[]
            {
                BuildStatusByte(Command.ProgramChange, channel),
                program
            });
        }

        public static MidiMessage BuildChannelPressure(int channel, byte pressure)
        {
            if (!IsValidChannel(channel) || pressure > MaxPressure) return null;

            return new MidiMessage(new[]
            {
                BuildStatusByte(Command.ChannelPressure, channel),
                pressure
            });
        }

        /// <summary>
        /// Splits the value into two 7-bit data bytes, low part first: 8192 (0x2000) gives 0x00
        /// then 0x40. Bits above the fourteenth are dropped.
        /// </summary>
        public static MidiMessage BuildPitchBend(int channel, short range)
        {
            if (!IsValidChannel(channel)) return null;

            return new MidiMessage(new[]
            {
                BuildStatusByte(Command.PitchBend, channel),
                (byte) (range & DataByteMask),
                (byte) ((range >> 7) & DataByteMask)
            });
        }

        public static MidiMessage BuildPitchBend(int channel, byte rangeLsb, byte rangeMsb)
        {
            if (!IsValidChannel(channel)) return null;

            return new MidiMessage(new[]
            {
                BuildStatusByte(Command.PitchBend, channel),
                (byte) (rangeLsb & DataByteMask),
                (byte) (rangeMsb & DataByteMask)
            });
        }

        public static MidiMessage BuildSystem(byte manufacturerId, byte[] data)
        {
            // The result is exactly 2 + data.Length bytes: status 0xF0, the masked ID, then each
            // payload byte masked to seven bits. i walks the output while d walks the input.
            var m = new byte[2 + data.Length];
            m[0] = (byte) Command.System;
            m[1] = (byte) (manufacturerId & DataByteMask);
            var d = 0;
            for (var i = 2; d < data.Length; i++)
            {
                m[i] = (byte) (data[d++] & DataByteMask);
            }

            return new MidiMessage(m);
        }

        /// <summary>
        /// Same layout as the two-argument form with a masked model ID inserted at index 2, giving
        /// 3 + data.Length bytes.
        /// </summary>
        public static MidiMessage BuildSystem(byte manufacturerId, byte modelId, byte[] data)
        {
            var m = new byte[3 + data.Length];
            m[0] = (byte) Command.System;
            m[1] = (byte) (manufacturerId & DataByteMask);
            m[2] = (byte) (modelId & DataByteMask);
            var d = 0;
            for (var i = 3; d < data.Length; i++)
            {
                m[i] = (byte) (data[d++] & DataByteMask);
            }

            return new MidiMessage(m);
        }

        public static MidiMessage BuildSystemReset()
        {
            return new MidiMessage(new[]
            {
                (byte) Command.SystemReset
            });
        }

        /// <summary>
        /// Builds only NoteOn, NoteOff, ProgramChange and ControlChange, each from just the
        /// arguments it needs; any other command gives null. NoteOff always uses velocity 0 and
        /// ignores noteVelocity.
        /// </summary>
        public static MidiMessage BuildCommonMessage(Command command, int channel, byte noteNumber,
            byte noteVelocity, byte programNumber, byte controlNumber, byte controlValue)
        {
            switch (command)
            {
                case Command.NoteOn:
                    return BuildNoteOn(channel, noteNumber, noteVelocity);
                case Command.NoteOff:
                    return BuildNoteOff(channel, noteNumber, MinVelocity);
                case Command.ProgramChange:
                    return BuildProgramChange(channel, programNumber);
                case Command.ControlChange:
                    return BuildControlChange(channel, controlNumber, controlValue);
            }

            return null;
        }

        /// <summary>
        /// Example: a NoteOn on channel 2 with note 60 and velocity 100 prints Midi Message
        /// [Cmd:NoteOn][Ch:2][60][100]. A system message prints the low nibble of its status byte
        /// as the channel.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("Midi Message ");

            if (m_message == null)
            {
                sb.Append("[INVALID]");
            }
            else
            {
                Command c = GetCommand();
                sb.Append("[Cmd:");
                sb.Append(c);
                sb.Append("]");

                byte channel = Channel;
                sb.Append("[Ch:");
                sb.Append(channel);
                sb.Append("]");

                for (var i = 1; i < m_message.Length; ++i)
                {
                    sb.Append("[");
                    sb.Append(m_message[i]);
                    sb.Append("]");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Exact matches win first, so 0xFF maps to SystemReset and 0xF0 to System. Otherwise the
        /// channel nibble is masked off, so 0x93 becomes NoteOn and 0xF8 becomes System.
        /// </summary>
        static Command GetCommandFromStatusByte(byte status)
        {
            if (Enum.IsDefined(typeof(Command), status))
                return (Command) status;

            return (Command) (status & StatusByteCommandNibbleMask);
        }

        public Command GetCommand()
        {
            return GetCommandFromStatusByte(m_message[StatusByteIndex]);
        }

        /// <summary>
        ///     Type identifier for Midi Messages.
        /// </summary>
        public Command CommandType => GetCommand();

        /// <summary>
        ///     Provides channel Midi message was constructed with: Range = 0 - 15.
        /// </summary>
        public byte Channel => (byte) (m_message[StatusByteIndex] & StatusByteChannelNibbleMask);

        /// <summary>
        /// Allowed for NoteOff, NoteOn and PolyKeyPressure, all of which keep the note at byte 1.
        /// </summary>
        public byte GetNote()
        {
            Command c = GetCommand();

            if (!NoteBasedCommands.Contains(c))
            {
                throw new InvalidOperationException("MIDI message has no concept of \"note number\"");
            }

            return m_message[NoteNumberDataByteIndex];
        }

        /// <summary>
        /// PolyKeyPressure keeps its pressure at the same byte 2 but is refused here.
        /// </summary>
        public byte GetVelocity()
        {
            Command c = GetCommand();

            if (c == Command.NoteOff || c == Command.NoteOn)
            {
                return m_message[VelocityDataByteIndex];
            }
            throw new InvalidOperationException("MIDI message does not describe a command with velocity");
        }

        public byte GetProgram()
        {
            if (GetCommand() != Command.ProgramChange)
            {
                throw new InvalidOperationException("MIDI message does not describe a program change");
            }

            return m_message[ProgramDataByteIndex];
        }


        public byte GetControllerNumber()
        {
            if (GetCommand() != Command.ControlChange)
            {
                throw new InvalidOperationException("MIDI message does not describe a control change");
            }

            return m_message[ControllerNumberDataByteIndex];
        }

        public byte GetControllerValue()
        {
            if (GetCommand() != Command.ControlChange)
            {
                throw new InvalidOperationException("MIDI message does not describe a control change");
            }

            return m_message[ControllerValueDataByteIndex];
        }

        /// <summary>
        /// A null or non-MidiMessage argument returns 1. Otherwise the shorter message is smaller,
        /// so a 2-byte ProgramChange comes before any 3-byte NoteOn. Equal lengths compare the
        /// first differing byte, so status bytes 0x80 and 0x90 give -16. Message returns a fresh
        /// copy on every read.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            var midiMessage = obj as MidiMessage;
            if (midiMessage == null) return 1;
            if (ReferenceEquals(this, midiMessage)) return 0;

            var lengthComparison = Message.Length - midiMessage.Message.Length;
            if (lengthComparison == 0)
            {
                for (int i = 0; i < Message.Length; i++)
                {
                    lengthComparison = Message[i] - midiMessage.Message[i];

                    if (lengthComparison != 0)
                        break;
                }
            }

            return lengthComparison;
        }

        /// <summary>
        /// XOR ignores byte order, so [0x90, 60, 100] and [0x90, 100, 60] hash alike. Equal
        /// messages hold equal bytes, so the hash stays consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Message.Length.GetHashCode();
                foreach (var b in Message)
                    hashCode ^= b.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// A null left operand sorts first unless both are null. A null right operand reaches
        /// CompareTo, which returns 1.
        /// </summary>
        static int Compare(MidiMessage left, MidiMessage right)
        {
            if (ReferenceEquals(left, right)) return 0;

            if (Equals(left, null)) return -1;

            return left.CompareTo(right);
        }

        public override bool Equals(object obj)
        {
            var midiMessage = obj as MidiMessage;
            if (midiMessage == null) return false;

            return CompareTo(midiMessage) == 0;
        }

        public bool Equals(MidiMessage other)
        {
            return Compare(this, other) == 0;
        }

        /// <summary>
        /// Two nulls are equal. A null left with a non-null right is not equal, and Equals handles
        /// a null right.
        /// </summary>
        public static bool operator ==(MidiMessage left, MidiMessage right)
        {
            if (ReferenceEquals(left, null)) return ReferenceEquals(right, null);
            return left.Equals(right);
        }

        public static bool operator !=(MidiMessage left, MidiMessage right)
        {
            return !(left == right);
        }

        public static bool operator <(MidiMessage left, MidiMessage right)
        {
            return Compare(left, right) < 0;
        }

        public static bool operator >(MidiMessage left, MidiMessage right)
        {
            return Compare(left, right) > 0;
        }

        public static bool operator <=(MidiMessage left, MidiMessage right)
        {
            return Compare(left, right) <= 0;
        }

        public static bool operator >=(MidiMessage left, MidiMessage right)
        {
            return Compare(left, right) >= 0;
        }

        /// <summary>
        /// Copies the bytes, writes the new channel into the status byte and parses the result, so
        /// the outcome follows BuildFromRawBytes. It is null if the bytes do not parse, and a
        /// system message gets status 0xF0 back, so the channel is not kept.
        /// </summary>
        public MidiMessage CloneOnChannel(byte channel)
        {
            var message = (byte[]) m_message.Clone();
            message[StatusByteIndex] = BuildStatusByte(GetCommand(), channel);
            return BuildFromRawBytes(message);
        }

        /// <summary>
        /// Compares only the command nibble of the status byte and every byte after it. For
        /// example, 0x90 60 100 matches 0x95 60 100 but not 0x90 60 101.
        /// </summary>
        public bool SameMessageAnyChannel(MidiMessage midiMessage)
        {
            if (Message.Length != midiMessage.Message.Length)
                return false;

            // don't compare channels on status byte
            if ((Message[0] & StatusByteCommandNibbleMask) != (midiMessage.Message[0] & StatusByteCommandNibbleMask))
            {
                return false;
            }

            // AFTER Status byte compare all bytes
            for (int i = 1; i < Message.Length; ++i)
            {
                if (Message[i] != midiMessage.Message[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
