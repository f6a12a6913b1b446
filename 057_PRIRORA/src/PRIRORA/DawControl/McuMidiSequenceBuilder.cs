/*
 * Turns one outgoing control message and its value for a strip channel into a MidiSequence of
 * MCU-style MIDI messages. The public method tries three stages in turn and stops at the first one
 * that yields a sequence. First, a note-on lookup through McuNoteOnMidiCodeLookup for plain
 * buttons. Next, a switch of fixed encoders: pitch wheel for faders, control change for vPots, jog
 * wheel and external control, and SysEx for connection handshakes and version replies. Last,
 * hand-built key combinations that call back into the same method for each press and release. Out
 * parameters report whether a tally is expected and, for faders, the corrected value to tally
 * against, and every field is read-only after construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// Generates a MidiSequence from a given MCU message and value
    /// </summary>
    public class McuMidiSequenceBuilder
    {
        /// <summary>
        /// One trace source is shared by every instance and created at the Error level, so the
        /// Information and Verbose calls below are filtered by that level unless it is changed.
        /// </summary>
        private static readonly SeverityTraceSource Tracesource = new SeverityTraceSource(nameof(McuMidiSequenceBuilder), SourceLevels.Error);

        /// <summary>
        /// Delay inserted between the steps of a multi-part key sequence
        /// </summary>
        private const int PhaseDelayMs = 10;

        /// <summary>
        /// Supplies the port index, master flag and DAW type that go into each SysEx message this
        /// class builds.
        /// </summary>
        private readonly McuProtocolHandler mcuProtocolHandler;
        /// <summary>
        /// Maps a (message, channel) pair to a note number for the first build stage, and also
        /// supplies that message's tally expectation.
        /// </summary>
        private readonly McuNoteOnMidiCodeLookup midiCodeLookup;
        /// <summary>
        /// Selects which key combinations are built in QuoteActivity and is passed to the fader
        /// MSB/LSB split.
        /// </summary>
        private readonly DawType dawType;
        /// <summary>
        /// Converts a fader value into a fader position and reports the corrected value that is
        /// handed back for tallying.
        /// </summary>
        private readonly DawFaderGainLaw dawFaderGainLaw;

        public McuMidiSequenceBuilder(McuProtocolHandler mcuProtocolHandler, McuNoteOnMidiCodeLookup midiCodeLookup, DawType dawType, DawFaderGainLaw dawFaderGainLaw)
        {
            this.dawType = dawType;
            this.dawFaderGainLaw = dawFaderGainLaw;
            this.mcuProtocolHandler = mcuProtocolHandler;
            this.midiCodeLookup = midiCodeLookup;
        }

        /// <summary>
        /// Convenience overload for callers that need neither the tally expectation nor the fader
        /// tally value, and it is also the overload the composite key sequences call recursively.
        /// </summary>
        public MidiSequence BuildSendMessageMidiSequence(int channel, DawControlMessage msg, DawControlValue value)
        {
            bool? tallyExpected;
            DawControlValue faderValue;
            return BuildSendMessageMidiSequence(channel, msg, value, out tallyExpected, out faderValue);
        }

        // May return null if bad parameters are passed
        // Values passed for channel here should be 0-7 INCLUSIVE
        public MidiSequence BuildSendMessageMidiSequence(int channel, DawControlMessage msg, DawControlValue value, out bool? tallyExpected, out DawControlValue valueForTally)
        {
            // Stage one runs first, so any message that has a note code in the lookup is always
            // sent as a note-on, even if it also has a case in the switch below.
            Tracesource.TraceEvent(TraceEventType.Information, 0, "BuildSendMessageMidiSequence Called with {0} {1}", msg, value);
            valueForTally = null;
            MidiSequence sequence = DisposeGroup(channel, msg, value, out tallyExpected);

            if (sequence == null)
            {
                // Clears any expectation the lookup set in DisposeGroup when a note code existed
                // but the value type could not be turned into a note-on. Without this, a stale
                // value would leak into the result.
                tallyExpected = null;
                switch (msg)
                {
                    case DawControlMessage.ChVPot:
                        tallyExpected = true;
                        sequence = new MidiSequence(ReplacePage(channel, value));
                        break;

                    // Tally is expected for a fader only when the DAW type is not None. The
                    // gain-law-corrected value is passed out so the caller can compare the echo
                    // against what was actually sent, not against the raw request.
                    case DawControlMessage.Fader:
                        tallyExpected = dawType != DawType.None
                                     && dawType != DawType.None;
                        sequence = new MidiSequence(DeployCommand(channel, value, out var sendValue));
                        valueForTally = sendValue;
                        break;

                    case DawControlMessage.JogWheel:
                        sequence = new MidiSequence(UpdateStub(value));
                        break;

                    case DawControlMessage.McuExtControl:
                        sequence = new MidiSequence(InsertEmulator(value));
                        break;

                    case DawControlMessage.ConnectionQuery:
                        // The connection query payload is the device query response for this port
                        // with challenge bytes appended (see DisposeStream).
                        sequence = new MidiSequence(new McuDawSysExMessage(DisposeStream(), global::DawControl.McuUtilities.HostConnectionQuery, mcuProtocolHandler.IsMaster, mcuProtocolHandler.DawType));
                        break;

                    case DawControlMessage.QueryResponseOk:
                        // The OK and error responses use the same device query payload for this
                        // port and differ only in the confirmation or error code passed second.
                        sequence = new MidiSequence(new McuDawSysExMessage(global::DawControl.McuUtilities.CreateDeviceQueryResponse(mcuProtocolHandler.PortIndex).ToArray(), global::DawControl.McuUtilities.HostConnectionConfirmation, mcuProtocolHandler.IsMaster, mcuProtocolHandler.DawType));
                        break;

                    case DawControlMessage.QueryResponseError:
                        sequence = new MidiSequence(new McuDawSysExMessage(global::DawControl.McuUtilities.CreateDeviceQueryResponse(mcuProtocolHandler.PortIndex).ToArray(), global::DawControl.McuUtilities.HostConnectionError, mcuProtocolHandler.IsMaster, mcuProtocolHandler.DawType));
                        break;

                    case DawControlMessage.FirmwareVersionReply:
                        sequence = new MidiSequence(new McuDawSysExMessage(global::DawControl.McuUtilities.VersionReplyText.ToArray(), global::DawControl.McuUtilities.VersionReply, mcuProtocolHandler.IsMaster, mcuProtocolHandler.DawType));
                        break;
                }
            }

            // Stage three only runs when neither the lookup nor the switch produced a sequence. It
            // overwrites tallyExpected: false if it builds something, null if not.
            if (sequence == null)
            {
                sequence = QuoteActivity(channel, msg, value, out tallyExpected);
            }

            // A null here means no stage knew the message for this DAW type, and null is what the
            // caller receives.
            if (sequence == null)
            {
                Tracesource.TraceEvent(TraceEventType.Error, 0, $"Error: unsupported MCU message (ch={channel:x} msg=\"{msg}\" value={value}) for DAW type {dawType}");
            }

            return sequence;
        }

        // handle simple note-on/off message type where we just need to convert the control value to note on/off
        // This is the usual way to map MCU buttons onto another DAW's commands.
        private MidiSequence DisposeGroup(int channel, DawControlMessage message, DawControlValue value, out bool? tallyExpected)
        {
            // Returns null either when the lookup has no code for this message and channel, or
            // when the value is neither a switch nor a bool.
            MidiSequence sequence = null;
            // int.MaxValue is the lookup's sentinel for no entry. It is also what GetMidiValue
            // stores for messages missing from both dictionaries.
            int noteValue = midiCodeLookup.GetMidiNoteOnValueFromControlMessageAndChannel(message, channel, out tallyExpected);
            if (noteValue != int.MaxValue)
            {
                MidiMessage noteOnMessage = BatchBuildEmulator(noteValue, value);
                if (noteOnMessage != null)
                {
                    sequence = new MidiSequence(noteOnMessage);
                }
            }
            return sequence;
        }

        /// <summary>
        /// A handful of special cases that need doing by hand
        /// </summary>
        private MidiSequence QuoteActivity(int channel, DawControlMessage message, DawControlValue value, out bool? tallyExpected)
        {
            // Only a SwitchDawControlValue with Press counts. A Release, or any other value type,
            // makes each handled case below return an empty but non-null sequence, so the release
            // of a composite button sends nothing and logs no error.
            bool isPressEvent = value is SwitchDawControlValue switchDawControlValue && switchDawControlValue.Value == SwitchDawControlValue.SwitchAction.Press;
            MidiSequence sequence = null;
            switch (message)
            {
                case DawControlMessage.ClearSolos:
                    // Logic Pro only. Option held around a press and release of Solo on the given
                    // channel. For example, channel 3 gives EdOption press on channel 0, Solo
                    // press and release on channel 3, then EdOption release on channel 0.
                    if (dawType == DawType.McuLogicPro)
                    {
                        sequence = !isPressEvent ? new MidiSequence() : new MidiSequence(BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Press),
                                                                                         BuildSendMessageMidiSequence(channel, DawControlMessage.Solo, SwitchDawControlValue.Press),
                                                                                         BuildSendMessageMidiSequence(channel, DawControlMessage.Solo, SwitchDawControlValue.Release),
                                                                                         BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Release));
                    }
                    break;
                case DawControlMessage.ClearMutes:
                    // Logic Pro only. The same Option-wrapped pattern as ClearSolos, but with Cut
                    // on the given channel.
                    if (dawType == DawType.McuLogicPro)
                    {
                        sequence = !isPressEvent ? new MidiSequence() : new MidiSequence(BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(channel, DawControlMessage.Cut, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(channel, DawControlMessage.Cut, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Release));
                    }
                    break;
                case DawControlMessage.RecRdyAll:
                    // Logic Pro only. Option wrapped around RecReady. DisarmAllTracks below builds
                    // the same four steps.
                    if (dawType == DawType.McuLogicPro)
                    {
                        sequence = !isPressEvent ? new MidiSequence() : new MidiSequence(BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(channel, DawControlMessage.RecReady, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(channel, DawControlMessage.RecReady, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Release));
                    }
                    break;
                // Built for every DAW type. Shift held around a press and release of Select on the
                // given channel.
                case DawControlMessage.FaderToZero:
                    sequence = !isPressEvent ? new MidiSequence()
                        : new MidiSequence(BuildSendMessageMidiSequence(0, DawControlMessage.EdShift, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(channel, DawControlMessage.Select, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(channel, DawControlMessage.Select, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdShift, SwitchDawControlValue.Release));
                    break;
                case DawControlMessage.ClearAllMeterOverloads:
                    // Built for any DAW type except None. Ctrl held around a press and release of
                    // NameVal, all on channel 0.
                    if (dawType != DawType.None)
                    {
                        sequence = !isPressEvent ? new MidiSequence() : new MidiSequence(BuildSendMessageMidiSequence(0, DawControlMessage.EdCtrl, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(0, DawControlMessage.NameVal, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(0, DawControlMessage.NameVal, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdCtrl, SwitchDawControlValue.Release));
                    }
                    break;
                // Built for every DAW type. Shift held around a press and release of CsFlip on the
                // given channel.
                case DawControlMessage.Swap:
                    sequence = !isPressEvent ? new MidiSequence()
                        : new MidiSequence(BuildSendMessageMidiSequence(0, DawControlMessage.EdShift, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(channel, DawControlMessage.CsFlip, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(channel, DawControlMessage.CsFlip, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdShift, SwitchDawControlValue.Release));
                    break;
                case DawControlMessage.BanksChanLeft:
                    // DAW type None only. Shift wraps BanksBankLeft, with a PhaseDelayMs pause
                    // after the Shift press and before its release, so the modifier is in place
                    // before the bank key and is not dropped before it.
                    if (dawType == DawType.None)
                    {
                        sequence = !isPressEvent ? new MidiSequence() : new MidiSequence(BuildSendMessageMidiSequence(0, DawControlMessage.EdShift, SwitchDawControlValue.Press),
                            new MidiSequence(new PriroraMidiTxDelayMessage(PhaseDelayMs)),
                            BuildSendMessageMidiSequence(channel, DawControlMessage.BanksBankLeft, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(channel, DawControlMessage.BanksBankLeft, SwitchDawControlValue.Release),
                            new MidiSequence(new PriroraMidiTxDelayMessage(PhaseDelayMs)),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdShift, SwitchDawControlValue.Release));
                    }
                    break;
                case DawControlMessage.BanksChanRight:
                    // The mirror of BanksChanLeft, using BanksBankRight: DAW type None only, with
                    // the same two pauses around the bank key.
                    if (dawType == DawType.None)
                    {
                        sequence = !isPressEvent ? new MidiSequence() : new MidiSequence(BuildSendMessageMidiSequence(0, DawControlMessage.EdShift, SwitchDawControlValue.Press),
                            new MidiSequence(new PriroraMidiTxDelayMessage(PhaseDelayMs)),
                            BuildSendMessageMidiSequence(channel, DawControlMessage.BanksBankRight, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(channel, DawControlMessage.BanksBankRight, SwitchDawControlValue.Release),
                            new MidiSequence(new PriroraMidiTxDelayMessage(PhaseDelayMs)),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdShift, SwitchDawControlValue.Release));
                    }
                    break;
                case DawControlMessage.PreviousDevice:
                    if (dawType == DawType.None)
                    {
                        // The pause is only inserted when the software platform is Unset.
                        // Otherwise null is passed in each delay slot of the sequence below.
                        MidiSequence phaseDelaySequence = ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset ? new MidiSequence(new PriroraMidiTxDelayMessage(PhaseDelayMs)) : null;
                        sequence = !isPressEvent ? new MidiSequence() : new MidiSequence(BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Press),
                            phaseDelaySequence,
                            BuildSendMessageMidiSequence(channel, DawControlMessage.BanksBankLeft, SwitchDawControlValue.Press),
                            phaseDelaySequence,
                            BuildSendMessageMidiSequence(channel, DawControlMessage.BanksBankLeft, SwitchDawControlValue.Release),
                            phaseDelaySequence,
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Release));
                    }
                    break;
                case DawControlMessage.NextDevice:
                    // The mirror of PreviousDevice, using BanksBankRight with the same
                    // platform-dependent pauses.
                    if (dawType == DawType.None)
                    {
                        MidiSequence phaseDelaySequence = ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset ? new MidiSequence(new PriroraMidiTxDelayMessage(PhaseDelayMs)) : null;
                        sequence = !isPressEvent ? new MidiSequence() : new MidiSequence(BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Press),
                            phaseDelaySequence,
                            BuildSendMessageMidiSequence(channel, DawControlMessage.BanksBankRight, SwitchDawControlValue.Press),
                            phaseDelaySequence,
                            BuildSendMessageMidiSequence(channel, DawControlMessage.BanksBankRight, SwitchDawControlValue.Release),
                            phaseDelaySequence,
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Release));
                    }
                    break;
                case DawControlMessage.DisarmAllTracks:
                    // Logic Pro only. It sends the same Option plus RecReady steps as RecRdyAll,
                    // but with the press test written the other way round.
                    if (dawType == DawType.McuLogicPro)
                    {
                        sequence = isPressEvent
                            ? new MidiSequence(BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Press),
                                               BuildSendMessageMidiSequence(channel, DawControlMessage.RecReady, SwitchDawControlValue.Press),
                                               BuildSendMessageMidiSequence(channel, DawControlMessage.RecReady, SwitchDawControlValue.Release),
                                               BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Release))
                            : new MidiSequence();
                    }
                    break;
                case DawControlMessage.DoublePressAmRead:
                    if (dawType == DawType.McuLogicPro || dawType == DawType.None)
                    {
                        MidiSequence phaseDelaySequence;
                        MidiSequence betweenPressesSequence;
                        // With DAW type None, every gap is 10 ms. With Logic Pro, each press and
                        // release is back to back, and only the gap between the two presses is 50
                        // ms.
                        if (dawType == DawType.None)
                        {
                            phaseDelaySequence = new MidiSequence(new PriroraMidiTxDelayMessage(PhaseDelayMs));
                            betweenPressesSequence = phaseDelaySequence;
                        }
                        else
                        {
                            phaseDelaySequence = null;
                            betweenPressesSequence = new MidiSequence(new PriroraMidiTxDelayMessage(50));
                        }

                        sequence = !isPressEvent ? new MidiSequence() : new MidiSequence(BuildSendMessageMidiSequence(channel, DawControlMessage.AmRead, SwitchDawControlValue.Press),
                                                                                         phaseDelaySequence,
                                                                                         BuildSendMessageMidiSequence(channel, DawControlMessage.AmRead, SwitchDawControlValue.Release),
                                                                                         betweenPressesSequence,
                                                                                         BuildSendMessageMidiSequence(channel, DawControlMessage.AmRead, SwitchDawControlValue.Press),
                                                                                         phaseDelaySequence,
                                                                                         BuildSendMessageMidiSequence(channel, DawControlMessage.AmRead, SwitchDawControlValue.Release));
                    }
                    break;
            }

            // Composite or empty sequences built here never expect a tally. An unhandled message
            // leaves the expectation null so the caller can tell it was not handled.
            tallyExpected = sequence != null ? false : (bool?)null;
            return sequence;
        }

        /// <summary>
        /// Get a MIDI Sysex byte array containing a "host query" response.
        /// </summary>
        private byte[] DisposeStream()
        {
            // The device query response for this port is built first, and the challenge bytes are
            // then appended to the end of that list.
            List<byte> contents = global::DawControl.McuUtilities.CreateDeviceQueryResponse(mcuProtocolHandler.PortIndex);
            List<byte> suffix = global::DawControl.McuUtilities.GetChallengeBytes();
            contents.AddRange(suffix);
            return contents.ToArray();
        }

        /// <summary>
        /// Builds a note-on on MIDI channel 0 using the looked-up note. Velocity 127 means pressed
        /// or true, and velocity 0 means released or false. Any other value type is logged and
        /// returns null.
        /// </summary>
        private static MidiMessage BatchBuildEmulator(int noteValue, DawControlValue value)
        {
            Tracesource.TraceEvent(TraceEventType.Information, 0, "GetNoteOnMidiMessage called with message {0:x} val {1:x}", noteValue, value);
            
            // SwitchDawControlValue and BoolDawControlValue are both turned into note on/off here
            if (value is SwitchDawControlValue switchControlValue)
            {
                // A release is sent as a note-on with velocity 0, not as a note-off message.
                return new NoteOnMessage(0, noteValue, switchControlValue.Value == SwitchDawControlValue.SwitchAction.Press ? 127 : 0);
            }

            if (value is BoolDawControlValue boolControlValue)
            {
                return new NoteOnMessage(0, noteValue, boolControlValue.Value ? 127 : 0);
            }
            Tracesource.TraceEvent(TraceEventType.Error, 0, $"GetNoteOnMidiMessage bad DawControlValue type {value.GetType()}");
            return null;
        }

        /// <summary>
        /// Get the PitchWheel message for the given fader position and channel.
        /// </summary>
        private MidiMessage DeployCommand(int channel, DawControlValue value, out DawControlValue processedValue)
        {
            Tracesource.TraceEvent(TraceEventType.Information, 0, "GetFaderPositionMidiMessage called: chan {0:x} val {1}", channel, value);
            // Only a DoubleDawControlValue is accepted. Any other type gives a null message and
            // hands the input value back unchanged as the tally value.
            if (value is DoubleDawControlValue doubleControlValue)
            {
                // The gain law gives the fader position to send and a corrected value, and it is
                // the corrected value, not the requested one, that is reported out for tallying.
                int faderPos = dawFaderGainLaw.DbToDawFaderPos(doubleControlValue.Value, out var correctedValue);
                processedValue = new DoubleDawControlValue(correctedValue);
                // The fader position is split into two 7-bit bytes, and the last argument passes
                // whether the DAW type is None into that split.
                HuiMidiSequenceBuilder.TenBitValueToSevenBitMsbLsb(faderPos, out var msb, out var lsb, dawType == DawType.None);
                Tracesource.TraceEvent(TraceEventType.Verbose, "GetFaderPositionMidiMessage building PitchWheel MidiSequence with position value {0}, msb 0x{1:x}, lsb 0x{2:x}", faderPos, msb, lsb);
                // The pitch-wheel MIDI channel is the strip channel itself, so strips 0 to 7 use
                // pitch-wheel channels 0 to 7 with the LSB byte first.
                return new PitchWheelMessage(channel, lsb, msb);
            }
            Tracesource.TraceEvent(TraceEventType.Error, 0, $"GetFaderPositionMidiMessage bad DawControlValue type {value.GetType()}");
            processedValue = value;
            return null;
        }

        /// <summary>
        /// Converts the vPot offset int into a MIDI message (ControlChange)
        /// We can't translate vPot mode messages into anything sensible, so it doesn't go here
        /// </summary>
        /// <returns></returns>
        private static MidiMessage ReplacePage(int channel, DawControlValue value)
        {
            Tracesource.TraceEvent(TraceEventType.Information, 0, "MakeVPotMidiMessage called: chan {0:x} val {1}", channel, value);
            if (value is IntDawControlValue intControlValue)
            {
                // The strip channel is OR-ed into the controller number, so strips 0 to 7 map to
                // CC 0x10 to 0x17. For example, channel 3 gives CC 0x13. This only holds for
                // channels 0 to 15.
                return new ControlChangeMessage(0, channel | 0x10, CopyCondition(intControlValue));
            }
            else
            {
                Tracesource.TraceEvent(TraceEventType.Error, 0, $"MakeVPotMidiMessage bad DawControlValue type {value.GetType()}");
                return null;
            }
        }
        
        /// <summary>
        /// Make a MIDI Control Change message from the jogwheel contents.
        /// </summary>
        private static MidiMessage UpdateStub(DawControlValue value)
        {
            Tracesource.TraceEvent(TraceEventType.Information, 0, "MakeJogWheelMidiMessage called: val {0}", value);
            if (value is IntDawControlValue intControlValue)
            {
                // The jog wheel uses the fixed controller 0x3c on MIDI channel 0, with the same
                // sign-and-magnitude value encoding as the vPots.
                return new ControlChangeMessage(0, 0x3c, CopyCondition(intControlValue));
            }
            Tracesource.TraceEvent(TraceEventType.Error, 0, $"MakeJogWheelMidiMessage bad DawControlValue type {value.GetType()}");
            return null;
        }

        /// <summary>
        /// Make a MIDI Control Change message from the MCU ExternalController message
        /// </summary>
        private MidiMessage InsertEmulator(DawControlValue value)
        {
            // This is logged at Error level on every call, even when the message is built.
            Tracesource.TraceEvent(TraceEventType.Error, 0, "MakeExtControllerMidiMessage: this is not yet fully implemented.");
            if (value is IntDawControlValue intControlValue)
            {
                // Any positive value sends 127, and zero or a negative value sends 0, on
                // controller 0x2E.
                return new ControlChangeMessage(0, 0x2E, intControlValue.Value > 0 ? 127 : 0);
            }
            Tracesource.TraceEvent(TraceEventType.Error, 0, $"MakeExtControllerMidiMessage bad DawControlValue type {value.GetType()}");
            return null;
        }

        /// <summary>
        /// Encode a signed integer into the MCU sign-and-magnitude format (bit 6 is the sign, the low 6 bits the magnitude).
        /// </summary>
        private static int CopyCondition(IntDawControlValue value)
        {
            // The input is divided by 4 and capped at 63 before the sign bit is OR-ed in. For
            // example, -20 gives 0x40 | 5 = 0x45, +300 gives 63 = 0x3F, and -3 gives 0x40 with
            // zero magnitude, because integer division rounds toward zero.
            byte sign = (byte)(value.Value < 0 ? 0x40 : 0x00);
            int mag = Math.Min(Math.Abs(value.Value) / 4, 63);
            return sign | mag;
        }
    }
}
