/*
 * Turns DAW control messages and their values into HUI MIDI sequences, and reports whether a tally
 * is expected back for each one. BuildSendMessageMidiSequence switches on the message. Buttons
 * become a CC 0x0F / CC 0x2F pair, knobs become a single signed-magnitude CC, faders become a
 * 10-bit position split over two CCs, and touches become another two-CC pair. Messages it cannot
 * build directly are passed to SortVector. SortVector assembles macros from recursive calls back
 * into BuildSendMessageMidiSequence, mostly modifier keys held around a key tap. The only
 * per-instance state is the group counter that Prev/Next advance; the active-sensing sequence is
 * cached statically and shared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl
{
    public class HuiMidiSequenceBuilder
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(@"HuiMidiSequenceBuilder");
        /// <summary>
        /// Group number last typed by Prev/Next/GotoMarker1. It starts at 1, and SortVector never
        /// sets it below 1, so DawUtilGroupNum always gets at least one digit.
        /// </summary>
        private int _grpNum;
        /// <summary>
        /// Created lazily by MakeActiveSenseMsg and shared by every instance. The same MidiSequence
        /// object is returned to every caller.
        /// </summary>
        private static MidiSequence _activeSenseMsg = null;
        public HuiMidiSequenceBuilder()
        {
            _grpNum = 1;
        }

        /// <summary>
        /// Overload that discards the tally expectation. SortVector and DawUtilGroupNum use it for
        /// each step of their macros.
        /// </summary>
        public MidiSequence BuildSendMessageMidiSequence(int channel, DawControlMessage msg, DawControlValue value)
        {
            bool? tallyExpected;
            return BuildSendMessageMidiSequence(channel, msg, value, out tallyExpected);
        }

        /// <summary>
        /// Gain law for the HUI DAW type, used only by the Fader case to turn a dB value into a
        /// 10-bit fader position.
        /// </summary>
        private static readonly DawFaderGainLaw FaderGainLaw = new DawFaderGainLaw(NetworkTypes.DawType.Hui);

        /// <summary>
        /// Returns null, with tallyExpected null and an error traced, when the message is unknown
        /// or its value has the wrong type for the builder it maps to. Otherwise tallyExpected
        /// comes from ControllerCodeFromMessage for messages built directly, stays null for
        /// ActiveSensing, and is false for SortVector macros.
        /// </summary>
        public MidiSequence BuildSendMessageMidiSequence(int channel, DawControlMessage msg, DawControlValue value, out bool? tallyExpected)
        {
            MidiSequence midiActions = null;
            tallyExpected = null;
            switch (msg)
            {
                case DawControlMessage.ActiveSensing:
                    midiActions = MakeActiveSenseMsg();
                    break;
                case DawControlMessage.Solo:
                case DawControlMessage.Cut:
                case DawControlMessage.RecReady:
                case DawControlMessage.Insert:
                case DawControlMessage.ChVSel:
                case DawControlMessage.AutoSw:
                case DawControlMessage.Select:
                    // Per-strip buttons add channel * 256 to the code, which puts the channel in
                    // the high byte that MakeSwitchMsg sends as the CC 0x0F value. For example, a
                    // code of 0x0002 on channel 3 becomes 0x0302, sending 0x0F=3 then 0x2F=0x42 on
                    // press, or 0x2F=0x02 on release.
                    midiActions = MakeSwitchMsg(DawControlMessageHuiEx.ControllerCodeFromMessage(msg, out tallyExpected) + (channel * 256), value);
                    break;

                case DawControlMessage.Fader:
                    // set the gain of the selected track
                    var fv = value as DoubleDawControlValue;
                    // Any other value type leaves midiActions null. The message then goes to
                    // SortVector, which has no Fader case, so the call ends in the error trace
                    // with a null result.
                    if (fv != null)
                    {
                        var gain = FaderGainLaw.DbToDawFaderPos(fv.Value);
                        Tracer.TraceEvent(TraceEventType.Verbose,
                            "GetFaderPositionMidiMessage building MidiSequence with position value {0}", gain);
                        int msb;
                        int lsb;
                        // Splits the 10-bit position into its top seven bits and its low three
                        // bits shifted up by four. For example, position 1023 gives msb 127 and
                        // lsb 0x70.
                        TenBitValueToSevenBitMsbLsb(gain, out msb, out lsb);
                        bool? t;
                        // Both CCs pass the channel as the offset, so each CC number is code +
                        // channel. MSB goes out before LSB. tallyExpected comes from the FaderLsb
                        // lookup, while the FaderMsb result is discarded into t.
                        midiActions = new MidiSequence(
                            MakeCcMsg(DawControlMessageHuiEx.ControllerCodeFromMessage(DawControlMessage.FaderMsb, out t),
                                new IntDawControlValue(msb), channel),
                            MakeCcMsg(DawControlMessageHuiEx.ControllerCodeFromMessage(DawControlMessage.FaderLsb, out tallyExpected),
                                new IntDawControlValue(lsb), channel));
                    }
                    break;

                case DawControlMessage.Touched:
                    // Touches need a BoolDawControlValue. The channel is added to the code and
                    // sent as the CC 0x0F value, followed by CC 0x2F with 0x40 for touched or 0
                    // for released.
                    midiActions = MakeTouchMsg(DawControlMessageHuiEx.ControllerCodeFromMessage(msg, out tallyExpected), value, channel);
                    break;

                case DawControlMessage.ChVPot:
                    tallyExpected = true;
                    // The channel is the CC offset, so each strip's knob uses CC number code +
                    // channel.
                    midiActions = MakeKnobMsg(DawControlMessageHuiEx.ControllerCodeFromMessage(msg, out tallyExpected), value, channel);
                    break;

                case DawControlMessage.TcRw:
                case DawControlMessage.TcFw:
                case DawControlMessage.TcStop:
                case DawControlMessage.TcPlay:
                case DawControlMessage.TcRec:
                case DawControlMessage.TcNudgeRight:
                case DawControlMessage.TcNudgeLeft:
                case DawControlMessage.FootPlay:
                case DawControlMessage.FootRec:
                    // Transport and foot switches ignore the channel and send the code as it is,
                    // so the CC 0x0F value is the code's own high byte.
                    midiActions = MakeSwitchMsg(DawControlMessageHuiEx.ControllerCodeFromMessage(msg, out tallyExpected), value);
                    break;

                case DawControlMessage.JogWheel: // teeny knob thing just to the left of the alpha wheel
                    // JogWheel uses the DawControlValue overload's default offset of 0, so the CC
                    // number is the code itself.
                    midiActions = MakeKnobMsg(DawControlMessageHuiEx.ControllerCodeFromMessage(msg, out tallyExpected), value);
                    break;

                // These buttons are global like the transport keys: the channel is not added to
                // the code.
                case DawControlMessage.TcScrub:
                case DawControlMessage.TcShuttle:
                case DawControlMessage.CursorMode:
                case DawControlMessage.CursorUp:
                case DawControlMessage.CursorDown:
                case DawControlMessage.CursorLeft:
                case DawControlMessage.CursorRight:
                case DawControlMessage.KpEnter:
                case DawControlMessage.KpClr:
                case DawControlMessage.KpEquals:
                case DawControlMessage.KpSlash:
                case DawControlMessage.KpAsterisk:
                case DawControlMessage.KpMinus:
                case DawControlMessage.KpPlus:
                case DawControlMessage.KpPoint:
                case DawControlMessage.Kp0:
                case DawControlMessage.Kp1:
                case DawControlMessage.Kp2:
                case DawControlMessage.Kp3:
                case DawControlMessage.Kp4:
                case DawControlMessage.Kp5:
                case DawControlMessage.Kp6:
                case DawControlMessage.Kp7:
                case DawControlMessage.Kp8:
                case DawControlMessage.Kp9:
                case DawControlMessage.TcAud:
                case DawControlMessage.TcPre:
                case DawControlMessage.TcIn:
                case DawControlMessage.TcOut:
                case DawControlMessage.TcPost:
                case DawControlMessage.TcRtz:
                case DawControlMessage.TcEnd:
                case DawControlMessage.TcLoop:
                case DawControlMessage.TcPunch:
                case DawControlMessage.TcOnLine:
                case DawControlMessage.WsEdit:
                case DawControlMessage.WsMix:
                case DawControlMessage.WsMem:
                case DawControlMessage.WsTrans:
                case DawControlMessage.WsStatus:
                case DawControlMessage.WsAlt:
                case DawControlMessage.BanksBankLeft:
                case DawControlMessage.BanksBankRight:
                case DawControlMessage.BanksChanLeft:
                case DawControlMessage.BanksChanRight:
                case DawControlMessage.F1:
                case DawControlMessage.F2:
                case DawControlMessage.F3:
                case DawControlMessage.F4:
                case DawControlMessage.F5:
                case DawControlMessage.F6:
                case DawControlMessage.F7:
                case DawControlMessage.F8:
                case DawControlMessage.CsRdyAll:
                case DawControlMessage.CsSuspend:
                case DawControlMessage.CsDefault:
                case DawControlMessage.CsBypass:
                case DawControlMessage.CsMute:
                case DawControlMessage.CsAssign:
                case DawControlMessage.CsOutput:
                case DawControlMessage.CsInput:
                case DawControlMessage.CsPan:
                case DawControlMessage.CsSendA:
                case DawControlMessage.CsSendB:
                case DawControlMessage.CsSendC:
                case DawControlMessage.CsSendD:
                case DawControlMessage.CsSendE:
                case DawControlMessage.PluginInsertParam:
                case DawControlMessage.PluginSel1:
                case DawControlMessage.PluginSel2:
                case DawControlMessage.PluginSel3:
                case DawControlMessage.PluginSel4:
                case DawControlMessage.PluginCompare:
                case DawControlMessage.PluginBypass:
                case DawControlMessage.PluginAssign:
                case DawControlMessage.EdCtrl:
                case DawControlMessage.EdShift:
                case DawControlMessage.EdMode:
                case DawControlMessage.EdUndo:
                case DawControlMessage.EdAlt:
                case DawControlMessage.EdOption:
                case DawControlMessage.EdTool:
                case DawControlMessage.EdSave:
                case DawControlMessage.EdPaste:
                case DawControlMessage.EdCut:
                case DawControlMessage.EdCapture:
                case DawControlMessage.EdDelete:
                case DawControlMessage.EdCopy:
                case DawControlMessage.EdSeparate:
                case DawControlMessage.StPhase:
                case DawControlMessage.StMonitor:
                case DawControlMessage.StAuto:
                case DawControlMessage.StSuspend:
                case DawControlMessage.StCreate:
                case DawControlMessage.StGroup:
                case DawControlMessage.AmTrim:
                case DawControlMessage.AmLatch:
                case DawControlMessage.AmRead:
                case DawControlMessage.AmOff:
                case DawControlMessage.AmWrite:
                case DawControlMessage.AmTouch:
                case DawControlMessage.AePlugin:
                case DawControlMessage.AePan:
                case DawControlMessage.AeFader:
                case DawControlMessage.AeSendMute:
                case DawControlMessage.AeSend:
                case DawControlMessage.AeMute:
                case DawControlMessage.CsFlip:
                    midiActions = MakeSwitchMsg(DawControlMessageHuiEx.ControllerCodeFromMessage(msg, out tallyExpected), value);
                    break;

                case DawControlMessage.PluginVPot1:
                case DawControlMessage.PluginVPot2:
                case DawControlMessage.PluginVPot3:
                case DawControlMessage.PluginVPot4:
                case DawControlMessage.PluginScrollVPot:
                    // Plugin knobs add the channel to the code, as ChVPot does.
                    midiActions = MakeKnobMsg(DawControlMessageHuiEx.ControllerCodeFromMessage(msg, out tallyExpected), value, channel);
                    break;

                case DawControlMessage.PluginUnknown1:
                case DawControlMessage.PluginUnknown2:
                case DawControlMessage.PluginUnknown3:
                case DawControlMessage.PluginUnknown4:
                    midiActions = MakeSwitchMsg(DawControlMessageHuiEx.ControllerCodeFromMessage(msg, out tallyExpected), value);
                    break;

            }
            // A null here means either a macro message with no direct case or a value that a
            // builder rejected for its type. Only the first kind gets a result from SortVector.
            if (midiActions == null) // deferred message building
            {
                midiActions = SortVector(channel, msg, value, out tallyExpected);
            }

            // Reached when SortVector has no case for the message either.
            if (midiActions == null)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, @"Error: can't build unknown HUI message: {0}", msg.ToDescription());
                tallyExpected = null;
            }

            return midiActions;
        }

        /// <summary>
        /// Builds each macro as a complete press-and-release sequence emitted on the press. For a
        /// recognised macro, a release, or any value that is not a SwitchDawControlValue Press,
        /// gives an empty sequence. Modifier keys go out on channel 0 and are released in reverse
        /// order around the target key on chan. Unknown messages return null.
        /// </summary>
        private MidiSequence SortVector(int chan, DawControlMessage msg, DawControlValue value, out bool? tallyExpected)
        {
            bool pressed;
            var switchValue = value as SwitchDawControlValue;
            pressed = switchValue != null && switchValue.Value == SwitchDawControlValue.SwitchAction.Press;

            MidiSequence midiActions = null;
            switch (msg)
            {
                case DawControlMessage.ToStart:
                    // Holds EdCtrl while tapping TcRtz on chan, with a delay message of 20 after
                    // the modifier press. ToEnd below has the same shape with TcEnd.
                    midiActions = pressed
                        ? new MidiSequence(
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdCtrl, SwitchDawControlValue.Press),
                            new MidiSequence(new PriroraMidiTxDelayMessage(20)), // why is this needed?
                            BuildSendMessageMidiSequence(chan, DawControlMessage.TcRtz, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.TcRtz, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdCtrl, SwitchDawControlValue.Release))
                        : new MidiSequence();
                    break;

                case DawControlMessage.ToEnd:
                    midiActions = pressed
                        ? new MidiSequence(
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdCtrl, SwitchDawControlValue.Press),
                            new MidiSequence(new PriroraMidiTxDelayMessage(20)), // why is this needed?
                            BuildSendMessageMidiSequence(chan, DawControlMessage.TcEnd, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.TcEnd, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdCtrl, SwitchDawControlValue.Release))
                        : new MidiSequence();
                    break;

                case DawControlMessage.Fill:
                    // Holds both EdShift and EdCtrl around a TcEnd tap, then releases EdCtrl
                    // before EdShift.
                    midiActions = pressed
                        ? new MidiSequence(
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdShift, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdCtrl, SwitchDawControlValue.Press),
                            new MidiSequence(new PriroraMidiTxDelayMessage(20)), // why is this needed?
                            BuildSendMessageMidiSequence(chan, DawControlMessage.TcEnd, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.TcEnd, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdCtrl, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdShift, SwitchDawControlValue.Release))
                        : new MidiSequence();
                    break;

                case DawControlMessage.FaderToZero:
                    // Unlike the EdOption macros, this one has no delay message: CsDefault is held
                    // while Select on chan is tapped.
                    midiActions = pressed
                        ? new MidiSequence(
                            BuildSendMessageMidiSequence(0, DawControlMessage.CsDefault, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.Select, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.Select, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.CsDefault, SwitchDawControlValue.Release))
                        : new MidiSequence();
                    break;

                case DawControlMessage.ClearSolos:
                    // ClearSolos, ClearMutes, RecRdyAll and SelectAll share one shape: EdOption
                    // held, a delay, then one tap of Solo, Cut, RecReady or Select respectively on
                    // chan.
                    midiActions = pressed
                        ? new MidiSequence(
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Press),
                            new MidiSequence(new PriroraMidiTxDelayMessage(20)), // why is this needed?
                            BuildSendMessageMidiSequence(chan, DawControlMessage.Solo, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.Solo, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Release))
                        : new MidiSequence();
                    break;

                case DawControlMessage.ClearMutes:
                    midiActions = pressed
                        ? new MidiSequence(
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Press),
                            new MidiSequence(new PriroraMidiTxDelayMessage(20)), // why is this needed?
                            BuildSendMessageMidiSequence(chan, DawControlMessage.Cut, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.Cut, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Release))
                        : new MidiSequence();
                    break;

                case DawControlMessage.RecRdyAll:
                    midiActions = pressed
                        ? new MidiSequence(
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Press),
                            new MidiSequence(new PriroraMidiTxDelayMessage(20)), // why is this needed?
                            BuildSendMessageMidiSequence(chan, DawControlMessage.RecReady, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.RecReady, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Release))
                        : new MidiSequence();
                    break;

                case DawControlMessage.SelectAll:
                    midiActions = pressed
                        ? new MidiSequence(
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Press),
                             new MidiSequence(new PriroraMidiTxDelayMessage(20)), // why is this needed?
                             BuildSendMessageMidiSequence(chan, DawControlMessage.Select, SwitchDawControlValue.Press),
                             BuildSendMessageMidiSequence(chan, DawControlMessage.Select, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Release))
                        : new MidiSequence();
                    break;

                case DawControlMessage.AllFaderToZero:
                    // Combines the SelectAll and FaderToZero shapes: EdOption and then CsDefault
                    // are held around the Select tap and released in reverse order.
                    midiActions = pressed
                        ? new MidiSequence(
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Press),
                            new MidiSequence(new PriroraMidiTxDelayMessage(20)), // why is this needed?
                            BuildSendMessageMidiSequence(0, DawControlMessage.CsDefault, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.Select, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.Select, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.CsDefault, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Release))
                        : new MidiSequence();
                    break;

                case DawControlMessage.SelFadersToZero:
                    // Same as AllFaderToZero with EdShift pressed inside EdOption, so three
                    // modifiers unwind in reverse.
                    midiActions = pressed
                        ? new MidiSequence(
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdShift, SwitchDawControlValue.Press),
                            new MidiSequence(new PriroraMidiTxDelayMessage(20)), // why is this needed?
                            BuildSendMessageMidiSequence(0, DawControlMessage.CsDefault, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.Select, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.Select, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.CsDefault, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdShift, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.EdOption, SwitchDawControlValue.Release))
                        : new MidiSequence();
                    break;

                case DawControlMessage.VSelectSetDefault:
                    // Holds CsDefault around a ChVSel tap on chan, with no delay message.
                    midiActions = pressed
                        ? new MidiSequence(
                            BuildSendMessageMidiSequence(0, DawControlMessage.CsDefault, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.ChVSel, SwitchDawControlValue.Press),
                            BuildSendMessageMidiSequence(chan, DawControlMessage.ChVSel, SwitchDawControlValue.Release),
                            BuildSendMessageMidiSequence(0, DawControlMessage.CsDefault, SwitchDawControlValue.Release))
                        : new MidiSequence();
                    break;

                case DawControlMessage.Prev:
                case DawControlMessage.Next:
                case DawControlMessage.GotoMarker1:
                    if (pressed)
                    {
                       // GotoMarker1 resets to 1, Next adds 1 with no upper bound, and Prev
                       // subtracts 1 but stops at 1. For example, from 1 a Prev stays at 1 and two
                       // Nexts give 3. A release leaves _grpNum unchanged.
                       _grpNum = msg == DawControlMessage.GotoMarker1 ? 1 : msg == DawControlMessage.Next ? _grpNum + 1 : Math.Max(_grpNum - 1, 1);
                       midiActions = DawUtilGroupNum(_grpNum);
                    }
                    else
                    {
                        midiActions = new MidiSequence();
                    }
                    break;
            }
            // Every recognised macro reports that no tally is expected, including the empty
            // sequence sent on release.
            tallyExpected = midiActions != null ? false : (bool?)null;
            return midiActions;
        }
        /// <summary>
        /// Types the group number on the keypad as KpPoint, then the digits, then KpPoint again,
        /// each as a press followed by a release on channel 0.
        /// </summary>
        private MidiSequence DawUtilGroupNum(int gno)
        {
            var sequence = new MidiSequence();
            // convert the group num to a list digits
            var digits = new List<int>();
            // Peels digits off the low end and inserts each at the front, so they come out most
            // significant first. For 12, 2 is inserted and then 1 in front of it, leaving [1, 2],
            // so the keys sent are KpPoint, Kp1, Kp2, KpPoint. A gno of 0 or less yields no
            // digits.
            for (var num = gno; num > 0; num /= 10)
            {
                digits.Insert(0, num % 10);
            }
            //
            //   string sequence of the form kp point (group num keys) kp point where
            //    group num keys is a string of kpad up to 3 digits long
            //
            sequence.Add(BuildSendMessageMidiSequence(0, DawControlMessage.KpPoint, SwitchDawControlValue.Press));
            sequence.Add(BuildSendMessageMidiSequence(0, DawControlMessage.KpPoint, SwitchDawControlValue.Release));
            foreach (var digit in digits)
            {
                sequence.Add(BuildSendMessageMidiSequence(0, DawControlMessageHelpers.GetKeypadNumDawControlMessage(digit), SwitchDawControlValue.Press));
                sequence.Add(BuildSendMessageMidiSequence(0, DawControlMessageHelpers.GetKeypadNumDawControlMessage(digit), SwitchDawControlValue.Release));
            }
            sequence.Add(BuildSendMessageMidiSequence(0, DawControlMessage.KpPoint, SwitchDawControlValue.Press));
            sequence.Add(BuildSendMessageMidiSequence(0, DawControlMessage.KpPoint, SwitchDawControlValue.Release));
            return sequence;
        }
        /// <summary>
        /// Builds a NoteOnMessage with arguments 0, 0 and 0x7F on the first call, then returns that
        /// same object on every later call.
        /// </summary>
        public static MidiSequence MakeActiveSenseMsg()
        {
            if (_activeSenseMsg == null)
            {
                _activeSenseMsg = new MidiSequence(new NoteOnMessage(0, 0, 0x7F));
            }
            return _activeSenseMsg;
        }

        /// <summary>
        /// Splits the code into its high and low bytes (bits above 0xFFFF are masked off). It sends
        /// CC 0x0F with the high byte, then CC 0x2F with the low byte, setting bit 0x40 on press.
        /// </summary>
        private static MidiSequence MakeSwitchMsg(int code, bool value)
        {
            int baseVal = code;
            int msb = (baseVal & 0xFF00) >> 8;
            int lsb = baseVal & 0x00FF;

            return new MidiSequence(new ControlChangeMessage(0, 0x0F, msb), new ControlChangeMessage(0, 0x2F, value ? lsb | 0x40 : lsb));
        }

        /// <summary>
        /// Traces an error and returns null when the value is not a SwitchDawControlValue. Any
        /// action other than Press is sent as a release.
        /// </summary>
        private static MidiSequence MakeSwitchMsg(int code, DawControlValue value)
        {
            MidiSequence midiActions = null;
            var sValue = value as SwitchDawControlValue;
            if (sValue == null)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, @"MakeSwitchMsg: passed invalid value {0} for code {1}.", value, code);
            }
            else
            {
                var pressed = sValue.Value == SwitchDawControlValue.SwitchAction.Press;
                midiActions = MakeSwitchMsg(code, pressed);
            }

            return midiActions;
        }

        /// <summary>
        /// Sends one CC numbered code + parm whose value is a signed magnitude. The absolute value
        /// is integer-divided by 4 and clamped to 0x1F, and 0x40 is set for zero or positive input.
        /// For example, 10 gives 2 | 0x40 = 0x42, -10 gives 0x02, and -200 gives 50, which is
        /// clamped to 0x1F.
        /// </summary>
        private static MidiSequence MakeKnobMsg(int code, int value, int parm = 1)
        {
            var ccNum = code + parm;
            var neg = value < 0;
            if (neg)
            {
                value = Math.Abs(value);
            }

            value = value / 4;
            if (value > 0x1F)
            {
                value = 0x1F;
            }

            return new MidiSequence(new ControlChangeMessage(0, ccNum, !neg ? value | 0x40 : value));
        }

        /// <summary>
        /// Unwraps an IntDawControlValue for the int overload; other value types trace an error and
        /// return null. Its default offset is 0, not the 1 of the int overload.
        /// </summary>
        private static MidiSequence MakeKnobMsg(int code, DawControlValue value, int parm = 0)
        {
            MidiSequence midiActions = null;
            var iValue = value as IntDawControlValue;
            if (iValue == null)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, @"MakeKnobMsg: passed invalid value {0} for code {1}.", value, code);
            }
            else
            {
                var val = iValue.Value;
                // -----------------------------------------------------------------------------
                // HuiLib PluginVPot1
                // HuiLib PluginVPot2
                // HuiLib PluginVPot3
                // HuiLib PluginVPot4
                // HuiLib PluginScrollVPot
                // HuiLib JogWheel
                // HuiLib ChVPot
                midiActions = MakeKnobMsg(code, val, parm);
            }

            return midiActions;
        }

        /// <summary>
        /// Sends the value unchanged on CC code + parm with no range check. The fader path passes
        /// values from TenBitValueToSevenBitMsbLsb, which stay within 0..127 (at most 127 for msb
        /// and 0x70 for lsb).
        /// </summary>
        private static MidiSequence MakeCcMsg(int code, int value, int parm = 1)
        {
            var ccNum = code + parm;
            return new MidiSequence(new ControlChangeMessage(0, ccNum, value));
        }

        private static MidiSequence MakeCcMsg(int code, DawControlValue value, int parm = 1)
        {
            MidiSequence midiActions = null;
            var iValue = value as IntDawControlValue;
            if (iValue == null)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, @"MakeCcMsg: passed invalid value {0} for code {1}.", value, code);
            }
            else
            {
                var val = iValue.Value;
                midiActions = MakeCcMsg(code, val, parm);
            }

            return midiActions;
        }

        /// <summary>
        /// Shaped like a switch pair, but CC 0x0F carries code + parm rather than a byte of the
        /// code, and CC 0x2F is just 0x40 or 0, with no low bits.
        /// </summary>
        private static MidiSequence MakeTouchMsg(int code, bool touched, int parm = 1)
        {
            int ccNum = code + parm;
            return new MidiSequence(new ControlChangeMessage(0, 0x0F, ccNum),
                new ControlChangeMessage(0, 0x2F, touched ? 0x40 : 0));
        }

        /// <summary>
        /// Unwraps a BoolDawControlValue; other value types trace an error and return null.
        /// </summary>
        private static MidiSequence MakeTouchMsg(int code, DawControlValue value, int parm = 1)
        {
            MidiSequence midiActions = null;
            var bValue = value as BoolDawControlValue;
            if (bValue == null)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, @"MakeTouchMsg: passed invalid value {0} for code {1}.", value, code);
            }
            else
            {
                var touched = bValue.Value;
                midiActions = MakeTouchMsg(code, touched, parm);
            }

            return midiActions;
        }

        /// <summary>
        /// Inverse of TenBitValueToSevenBitMsbLsb: msb supplies bits 9..3 and the top three bits of
        /// lsb supply bits 2..0, with the low four bits of lsb ignored. For example, msb 127 and
        /// lsb 0x70 give 1016 + 7 = 1023.
        /// </summary>
        public static int CombineLsbMsbToTenBitValue(int msb, int lsb)
        {
            return (msb << 3) + (lsb >> 4);
        }

        /// <summary>
        /// Only the low 10 bits of val are used. For example, 300 (0x12C) gives msb 0x25 and lsb
        /// 0x40, and 0x25 * 8 + 4 = 300. With bodgeMaxValTo14Bit set, 1023 gets lsb 0x7F instead of
        /// 0x70, the highest 14-bit pair; the fader path leaves the flag off.
        /// </summary>
        public static void TenBitValueToSevenBitMsbLsb(int val, out int msb, out int lsb, bool bodgeMaxValTo14Bit = false)
        {
            msb = (val & 0x3f8) >> 3;
            lsb = (val & 0x7) << 4;
            if (bodgeMaxValTo14Bit && val == 1023)
                lsb |= 0x0F;
        }
    }
}
