/*
 * Translates between the program's DAW control messages and HUI MIDI in both directions. On the
 * way out, SendMessage hands each message to DawControlMessageToMidi. That method maps most
 * messages to a single switch, CC, touch or knob message, and expands a few into timed key
 * combinations; fader dB values become positions through an interpolated table. On the way in, the
 * Receive overrides decode note, aftertouch, controller and SysEx data into InvokeActionHandler
 * calls. State carries across calls: controller 12 picks the zone that later controller 44 LED
 * messages are read against, fader MSBs wait for their LSB, and timecode digits and the drop-frame
 * flag are kept so either can redraw the timecode.
 */
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.IpMidi.Midi;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.IpMidi.Daw
{
    /// <summary>
    /// Handler for the Mackie HUI control surface protocol.
    /// Translates DAW control messages to HUI MIDI messages and decodes incoming HUI MIDI
    /// (LEDs, faders, VPOTs, channel names, centre labels and timecode) into DAW control messages.
    /// </summary>
    public class HuiProtocolHandler : DawProtocolHandler
    {
        /// <summary>
        /// One trace source serves every instance. Unknown outgoing messages and malformed incoming
        /// data are traced as errors; the per-message dump and undefined switches are traced at
        /// Verbose.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("HuiProtocolHandler");

        /// <summary>
        /// The controller supplies the connection manager used for active sense replies.
        /// </summary>
        public HuiProtocolHandler(IDawControlInterface controller)
        {
            // Ten zeroed timecode slots. Until timecode arrives, FormatTimecode renders each zero
            // byte as the digit 0, so the first redraw reads 0000000000.
            timecodeBytes = new byte[10];
            Controller = controller;
            // Marker numbering starts at 1, so the first Next press locates marker 2 and Prev
            // presses never go below 1.
            locationNumber = 1;
        }

        /// <summary>
        /// The potentially displayed name of each DAW channel on an HUI controller
        /// </summary>
        private readonly Dictionary<int, string> channelNames = Enumerable.Range(0, 8).ToDictionary(i => i, i => string.Empty);

        /// <summary>
        /// The centre scribble strip labels
        /// </summary>
        private readonly Dictionary<int, string> centreLabels = Enumerable.Range(0, 8).ToDictionary(i => i, i => string.Empty);

        /// <summary>
        /// The name shown in the centre scribble strip
        /// </summary>
        private string centreScribble = string.Empty;        
        /// <summary>
        /// Holds the last received timecode bytes, with the first arriving byte at index 9. They
        /// are kept between messages so a drop-frame change in zone 22 can redraw the same digits
        /// without new timecode data.
        /// </summary>
        private readonly byte[] timecodeBytes;
        /// <summary>
        /// Loop bound for FormatTimecode's blank fill; it equals the size of the digit buffer and
        /// of the output string.
        /// </summary>
        private const int TimecodeLength = 10;
        private const int TimecodeCharCount = 10;
        /// <summary>
        /// Set by controller 12 and read by every later controller 44 message until the next zone
        /// select, so a zone select must arrive before the LED messages it applies to.
        /// </summary>
        private int activeZone;
        /// <summary>
        /// Marker number used by Prev and Next; the Prev branch keeps it at 1 or above, and it
        /// persists between presses.
        /// </summary>
        private int locationNumber;
        /// <summary>
        /// Taken from bit 6 of a zone 22 message on port 0 or 2. It chooses '|' over ':' as the
        /// timecode separator for every later redraw.
        /// </summary>
        private bool dropFrame;
        /// <summary>
        /// Both timecode decoding paths run only while this is 0, which is its default value.
        /// </summary>
        private readonly int timecodeSource;
        /// <summary>
        /// Capacity of the centre label buffer; a label longer than this stops HandleCentreLabels
        /// for the rest of the message.
        /// </summary>
        private const int MaxLabelLength = 40;
        /// <summary>
        /// At most this many characters, starting at SysEx byte 7, are taken for a channel name.
        /// </summary>
        private const int ChannelNameLength = 4;

        // Fader MSBs received on controllers 0-7, combined with the LSBs received on controllers 32-39
        private readonly int[] faderMsbs = new int[8];

        // Fader dB to fader position map
        private static readonly Dictionary<double, double> FaderDbToPosition = new Dictionary<double, double>
        {                                    
            {-10000, 0},    /* -inf   */
            {-84, 16},      /* -84dB  */
            {-60, 70},      /* -60dB  */
            {-50, 100},     /* -50dB  */
            {-40, 132},     /* -40dB  */
            {-30, 256},     /* -30dB  */
            {-20, 378},     /* -20dB  */
            {-10, 572},     /* -10dB  */
            {-5, 668},      /*  -5dB  */
            {0, 766},       /*   0dB  */
            {5, 872},       /*  +5dB  */
            {10, 1022}      /* +10dB  */
        };

        /// <summary>
        /// Keys and values come from the same map, so entry i of each array forms one pair.
        /// FindSegment and Interpolate need both arrays ascending, as the pairs are listed.
        /// </summary>
        private static readonly double[] FaderDbPoints = FaderDbToPosition.Keys.ToArray();

        /// <summary>
        /// Positions rise with dB, so the same table can be searched from either column: by
        /// position to get dB, or by dB to get position.
        /// </summary>
        private static readonly double[] FaderPositionPoints = FaderDbToPosition.Values.ToArray();

        /// <summary>
        /// Perfect linear interpolation
        /// https://en.wikipedia.org/wiki/Linear_interpolation
        /// </summary>
        public static double LinearInterpolation(double valueIn, 
               double sourceRangeMin, double sourceRangeMax,
               double destRangeMin, double destRangeMax)
        {
            // Maps valueIn by its fraction of the source range onto the destination range; the two
            // source bounds must differ. For example 5 in 0..10 onto 100..200 gives 100*5/10+100 =
            // 150. Inputs outside the source range extrapolate past the destination bounds.
            return ((destRangeMax - destRangeMin) * (valueIn - sourceRangeMin) / (sourceRangeMax - sourceRangeMin)) + destRangeMin;
        }

        /// <summary>
        /// Poor-man's curved interpolation from a list of data points
        /// The X data is monotonic
        /// </summary>
        private static double Interpolate(double value,
            double[] xPoints,  // x
            double[] yPoints)  // y
        {
            // FindSegment returns the index of the first point above the value, so the bracketing
            // segment runs from index-1 to index. An index of 0, or one equal to the array length,
            // means the value lies outside the table.
            int itemIndex = FindSegment(xPoints, value);
            double answer;
            // Values below the first x point clamp to the first y value, and values at or beyond
            // the last x point clamp to the last y value, so the result never leaves the y range
            // of the table.
            if (itemIndex == 0)
                answer = yPoints[0];
            else if (itemIndex == yPoints.Length)
                answer = yPoints[yPoints.Length - 1];
            else
            {
                // Inside the table the two neighbouring pairs bound a straight segment, and the
                // curve is approximated piecewise by these segments.
                double xBefore = xPoints[itemIndex - 1];
                double xAfter = xPoints[itemIndex];
                double yBefore = yPoints[itemIndex - 1];
                double yAfter = yPoints[itemIndex];

                // Worked example for position 8 on the fader map: the segment is 0..16, mapping to
                // -10000..-84 dB, giving 9916*8/16 - 10000 = -5042 dB.
                answer = LinearInterpolation(value, xBefore, xAfter, yBefore, yAfter);
            }
            
            return answer;
        }

        /// <summary>
        /// Map HUI fader position to dB
        /// </summary>
        /// <param name="position">fader position between 0 and 1023</param>
        /// <returns>fader value in dB</returns>
        private static double FaderPositionToDb(int position)
        {
            // Searches the position column and reads the dB column. Position 766 equals a table
            // point, so FindSegment picks the next point, 872; interpolating at the segment start
            // gives exactly 0 dB. Positions of 1022 and above give +10 dB, and negative positions
            // give -10000.
            return Interpolate(position, FaderPositionPoints, FaderDbPoints);
        }

        /// <summary>
        /// Map HUI fader dB value (-inf to +10dB) to value between 0 and 1023
        /// </summary>
        private static int DbToFaderPosition(double db)
        {
            // Rounds the interpolated position with Convert.ToInt32, which rounds to nearest and
            // sends ties to the even value. For -15 dB the segment is -20..-10 over 378..572,
            // giving 194*5/10+378 = 475. Values above +10 dB clamp to 1022, and values below
            // -10000 dB clamp to 0.
            return Convert.ToInt32(Interpolate(db, FaderDbPoints, FaderPositionPoints));
        }

        /// <summary>
        /// Find the index of the first item of an ordered array that is greater than the value.
        /// Used for interpolation of arrays
        /// </summary>
        /// <param name="points">ordered array of doubles</param>
        /// <param name="value">Value to compare with each array item</param>
        /// <returns></returns>
        private static int FindSegment(IReadOnlyList<double> points, double value)
        {
            // Linear scan from the start. A value equal to point i is not below it, so the scan
            // moves on and selects the segment from i to i+1. Returns 0 when the value is below
            // every point, and Count when it is at or above every point.
            for (var i = 0; i < points.Count; ++i)
            {
                var item = points[i];
                if (value < item)
                    return i;
            }
            return points.Count;
        }

        #region "DAW Handler"
        /// <summary>
        /// Builds the MIDI for one outgoing message and returns null when nothing should be sent.
        /// That happens for ConnectionQuery, for unknown messages, for a Fader value that is not a
        /// DoubleDawControlValue, and for the compound commands on anything but a press. Compound
        /// commands call this method again for each key they use, so those keys must keep their own
        /// cases here.
        /// </summary>
        public MidiSequence DawControlMessageToMidi(int channel, DawControlMessage msg, DawControlValue value)
        {
            MidiSequence answer = null;
            // A value that is not a switch value leaves switchValue null, so isPressed is false
            // and the compound commands below produce nothing.
            var switchValue = (value as SwitchDawControlValue); 
            var isPressed = switchValue != null && switchValue.Value == SwitchDawControlValue.SwitchAction.Press;
            switch (msg)
            {
                case DawControlMessage.ActiveSensing:
                    answer = HuiInterfaceHelpers.MakeActiveSenseMsg();
                    break;
                case DawControlMessage.Solo:
                case DawControlMessage.Cut:
                case DawControlMessage.Recrdy:
                case DawControlMessage.Insert:
                case DawControlMessage.ChVsel:
                case DawControlMessage.AutoSw:
                case DawControlMessage.SelSw:
                case DawControlMessage.Select:
                    // The strip channel is folded in as a multiple of 256, so one int carries both
                    // the HUI code and the strip; for example strip 3 adds 768 to the code.
                    answer = HuiInterfaceHelpers.MakeSwitchMsg(HuiInterfaceHelpers.HuiCode(msg) + 256 * channel, value);
                    break;
                case DawControlMessage.Fader:
                    // Only a double dB value is accepted. It is mapped to a 0–1022 position
                    // through the table, split into MSB and LSB, and sent as two CC messages on
                    // the strip channel.
                    var faderValueOut = value as DoubleDawControlValue;
                    if (faderValueOut != null)
                    {
                        int valMsb, valLsb;
                        HuiInterfaceHelpers.Value2MsbLsb(DbToFaderPosition(faderValueOut.Value), out valMsb, out valLsb);
                        // The MSB message is placed before the LSB message in the sequence. The
                        // decode side of this class likewise caches the MSB and acts only when the
                        // LSB arrives.
                        answer = new MidiSequence(
                            HuiInterfaceHelpers.MakeCcMsg(HuiInterfaceHelpers.HuiCode(DawControlMessage.FaderMsb),
                            new IntDawControlValue(valMsb), channel),
                            HuiInterfaceHelpers.MakeCcMsg(HuiInterfaceHelpers.HuiCode(DawControlMessage.FaderLsb), 
                            new IntDawControlValue(valLsb), channel));
                    }
                    break;
                case DawControlMessage.Touched:
                case DawControlMessage.Touched2:
                    // Both touch sensors send their code unchanged and pass the strip as the
                    // channel argument instead of adding it to the code.
                    answer = HuiInterfaceHelpers.MakeTouchMsg(HuiInterfaceHelpers.HuiCode(msg), value, channel);
                    break;
                case DawControlMessage.ChVpot:
                    // The channel VPOT also passes the strip as the channel argument.
                    answer = HuiInterfaceHelpers.MakeKnobMsg(HuiInterfaceHelpers.HuiCode(msg), value, channel);
                    break;
                case DawControlMessage.TcRw:
                case DawControlMessage.TcFw:
                case DawControlMessage.TcStop:
                case DawControlMessage.TcPlay:
                case DawControlMessage.TcRec:
                case DawControlMessage.TcNudgeUp:
                case DawControlMessage.TcNudgeDown:
                case DawControlMessage.FootPlay:
                case DawControlMessage.FootRec:
                    // Global switches use the code alone with no channel added, so the channel
                    // passed in has no effect on these.
                    answer = HuiInterfaceHelpers.MakeSwitchMsg(HuiInterfaceHelpers.HuiCode(msg), value);
                    break;
                case DawControlMessage.JogWheel:
                    // The jog wheel is always sent with channel 1, whatever channel was passed.
                    answer = HuiInterfaceHelpers.MakeKnobMsg(HuiInterfaceHelpers.HuiCode(msg), value, 1);
                    break;
                case DawControlMessage.TcScrub:
                case DawControlMessage.TcShuttle:
                case DawControlMessage.CursorMode:
                case DawControlMessage.CursorUp:
                case DawControlMessage.CursorDown:
                case DawControlMessage.CursorLeft:
                case DawControlMessage.CursorRight:
                    // Scrub, shuttle and cursor keys are global switches like the transport keys
                    // above.
                    answer = HuiInterfaceHelpers.MakeSwitchMsg(HuiInterfaceHelpers.HuiCode(msg), value);
                    break;
                case DawControlMessage.KpEnter:
                case DawControlMessage.KpCopy:
                case DawControlMessage.KpClr:
                case DawControlMessage.KpEQ:
                case DawControlMessage.KpSlash:
                case DawControlMessage.KpAsterix:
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
                    // Keypad keys; MakeLocateMsg reaches the digit cases through
                    // GetKeypadNumDawControlMessage and uses KpPoint to open and close a location.
                    answer = HuiInterfaceHelpers.MakeSwitchMsg(HuiInterfaceHelpers.HuiCode(msg), value);
                    break;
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
                    // Transport edit and audition keys, including the RTZ and End keys that the
                    // ToStart, ToEnd and Fill sequences tap.
                    answer = HuiInterfaceHelpers.MakeSwitchMsg(HuiInterfaceHelpers.HuiCode(msg), value);
                    break;
                case DawControlMessage.WsEdit:
                case DawControlMessage.WsMix:
                case DawControlMessage.WsMem:
                case DawControlMessage.WsTrans:
                case DawControlMessage.WsStatus:
                case DawControlMessage.WsAlt:
                    // Window select keys, sent as global switches.
                    answer = HuiInterfaceHelpers.MakeSwitchMsg(HuiInterfaceHelpers.HuiCode(msg), value);
                    break;
                case DawControlMessage.AssignTrack:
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
                case DawControlMessage.CsRdyall:
                case DawControlMessage.CsSuspend:
                case DawControlMessage.CsDefault:
                case DawControlMessage.CsBypass:
                case DawControlMessage.CsMute:
                case DawControlMessage.CsOutput:
                case DawControlMessage.CsInput:
                case DawControlMessage.CsPan:
                case DawControlMessage.CsSendA:
                case DawControlMessage.CsSendB:
                case DawControlMessage.CsSendC:
                case DawControlMessage.CsSendD:
                case DawControlMessage.CsSendE:
                case DawControlMessage.AsSel1:
                case DawControlMessage.AsSel2:
                case DawControlMessage.AsSel3:
                case DawControlMessage.AsSel4:
                case DawControlMessage.AsCompare:
                case DawControlMessage.AsBypass:
                case DawControlMessage.AsAssign:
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
                case DawControlMessage.EdSeper:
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
                case DawControlMessage.AeSendmute:
                case DawControlMessage.AeSend:
                case DawControlMessage.AeMute:
                case DawControlMessage.CsFlip:
                    // Includes the Ctrl, Shift and Default keys that the compound commands below
                    // press and release.
                    answer = HuiInterfaceHelpers.MakeSwitchMsg(HuiInterfaceHelpers.HuiCode(msg), value);
                    break;
                case DawControlMessage.DspKnob1:
                case DawControlMessage.DspKnob2:
                case DawControlMessage.DspKnob3:
                case DawControlMessage.DspKnob4:
                    // Like the jog wheel, the four DSP knobs are always sent on channel 1.
                    answer = HuiInterfaceHelpers.MakeKnobMsg(HuiInterfaceHelpers.HuiCode(msg), value, 1);
                    break;
                case DawControlMessage.AsUkn1:
                case DawControlMessage.AsUkn2:
                case DawControlMessage.AsUkn3:
                case DawControlMessage.AsUkn4:
                case DawControlMessage.AsUkn5:
                    // These switches are sent the same way as the other global switches.
                    answer = HuiInterfaceHelpers.MakeSwitchMsg(HuiInterfaceHelpers.HuiCode(msg), value);
                    break;
                case DawControlMessage.ToStart:
                    // Ctrl is held with a pause before Return-To-Zero is tapped. Releases come in
                    // reverse order of presses, so the modifier is still down while RTZ is
                    // pressed. The delay argument is 20 in whatever units
                    // PriroraMidiTxDelayMessage uses.
                    if (isPressed)
                        answer = new MidiSequence(
                            DawControlMessageToMidi(channel, DawControlMessage.EdCtrl, SwitchDawControlValue.Press),
                            new MidiSequence(new PriroraMidiTxDelayMessage(20)),
                            DawControlMessageToMidi(channel, DawControlMessage.TcRtz, SwitchDawControlValue.Press),
                            DawControlMessageToMidi(channel, DawControlMessage.TcRtz, SwitchDawControlValue.Release),
                            DawControlMessageToMidi(channel, DawControlMessage.EdCtrl, SwitchDawControlValue.Release));
                    break;
                // Same timing and order as ToStart, but the key tapped while Ctrl is held is End.
                case DawControlMessage.ToEnd:
                    // A release produces null, so the whole sequence is emitted on the press and
                    // the matching release sends nothing.
                    if (isPressed)
                        answer = new MidiSequence(
                            DawControlMessageToMidi(channel, DawControlMessage.EdCtrl, SwitchDawControlValue.Press),
                            new MidiSequence(new PriroraMidiTxDelayMessage(20)),
                            DawControlMessageToMidi(channel, DawControlMessage.TcEnd, SwitchDawControlValue.Press),
                            DawControlMessageToMidi(channel, DawControlMessage.TcEnd, SwitchDawControlValue.Release),
                            DawControlMessageToMidi(channel, DawControlMessage.EdCtrl, SwitchDawControlValue.Release));
                    break;
                // Shift and Ctrl are both pressed before the delay and released in reverse order
                // after End is tapped, so both modifiers are down while End is pressed.
                case DawControlMessage.Fill:
                    if (isPressed)
                        answer = new MidiSequence(
                            DawControlMessageToMidi(channel, DawControlMessage.EdShift, SwitchDawControlValue.Press),
                            DawControlMessageToMidi(channel, DawControlMessage.EdCtrl, SwitchDawControlValue.Press),
                            new MidiSequence(new PriroraMidiTxDelayMessage(20)),
                            DawControlMessageToMidi(channel, DawControlMessage.TcEnd, SwitchDawControlValue.Press),
                            DawControlMessageToMidi(channel, DawControlMessage.TcEnd, SwitchDawControlValue.Release),
                            DawControlMessageToMidi(channel, DawControlMessage.EdCtrl, SwitchDawControlValue.Release),
                            DawControlMessageToMidi(channel, DawControlMessage.EdShift, SwitchDawControlValue.Release));
                    break;
                // Default is held while the strip's Select is tapped. Default is a global switch,
                // so the channel 0 passed for it adds nothing to its code; Select gets the strip
                // channel added to its code.
                case DawControlMessage.FaderToZero:
                    if (isPressed)
                        answer = new MidiSequence(
                            DawControlMessageToMidi(0, DawControlMessage.CsDefault, SwitchDawControlValue.Press),
                            DawControlMessageToMidi(channel, DawControlMessage.Select, SwitchDawControlValue.Press),
                            DawControlMessageToMidi(channel, DawControlMessage.Select, SwitchDawControlValue.Release),
                            DawControlMessageToMidi(0, DawControlMessage.CsDefault, SwitchDawControlValue.Release));
                    break;
                case DawControlMessage.Prev:
                case DawControlMessage.Next:
                    if (isPressed)
                    {
                        // Next grows without an upper bound, while Prev stops at 1, so a Prev
                        // press at 1 locates marker 1 again. The updated number is stored before
                        // the locate sequence is built.
                        locationNumber = msg == DawControlMessage.Next ? locationNumber + 1 : Math.Max(locationNumber - 1, 1);
                        // The locate is typed on the keypad, so the result is a sequence of key
                        // taps rather than a single message.
                        answer = MakeLocateMsg(locationNumber);
                    }
                    break;
                case DawControlMessage.ConnectionQuery:
                    // No MIDI is produced, so SendMessage sends nothing for a connection query.
                    break;
                default:
                    // Unhandled messages are only traced; the null result means nothing is sent.
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Error: can't build unknown HUI message: {0}", msg.ToDescription());
                    break;
            }
            return answer;
        }

        /// <summary>
        /// Types the marker number on the keypad between two taps of the point key, each key as a
        /// press followed by a release. Digits are collected most significant first by inserting
        /// each remainder at the front: 305 yields 5, then 0 and then 3 at the front, giving 3, 0,
        /// 5. A location of 0 or below yields no digits, leaving only the two point taps.
        /// </summary>
        private MidiSequence MakeLocateMsg(int location)
        {
            var answer = new MidiSequence();
            var numParts = new List<int>();
            for (var remainder = location; remainder > 0; remainder /= 10)
                numParts.Insert(0, remainder % 10);
            // Keypad keys are global switches, so channel 0 is passed for every key in the
            // sequence.
            answer.Add(DawControlMessageToMidi(0, DawControlMessage.KpPoint, SwitchDawControlValue.Press));
            answer.Add(DawControlMessageToMidi(0, DawControlMessage.KpPoint, SwitchDawControlValue.Release));
            // Each digit is pressed and released before the next, in the same order as they appear
            // in the number.
            foreach (var num in numParts)
            {
                answer.Add(DawControlMessageToMidi(
                    0, DawControlMessageHelpers.GetKeypadNumDawControlMessage(num), SwitchDawControlValue.Press));
                answer.Add(DawControlMessageToMidi(
                    0, DawControlMessageHelpers.GetKeypadNumDawControlMessage(num), SwitchDawControlValue.Release));
            }
            // The closing point tap ends the typed location.
            answer.Add(DawControlMessageToMidi(0, DawControlMessage.KpPoint, SwitchDawControlValue.Press));
            answer.Add(DawControlMessageToMidi(0, DawControlMessage.KpPoint, SwitchDawControlValue.Release));
            return answer;
        }

        /// <summary>
        /// Null results from DawControlMessageToMidi are dropped here. That is how unsupported
        /// messages, releases of compound commands and connection queries end up sending nothing.
        /// </summary>
        public override void SendMessage(int channel, DawControlMessage msg, DawControlValue value)
        {
            var midiMsgs = DawControlMessageToMidi(channel, msg, value);
            if (midiMsgs != null)
                SendMidiMsgsToPort(midiMsgs);
        }

        public override void ReceiveNoteOn(int channel, int note, int velocity)
        {
            // Only note 0 with velocity 0 is acted on: it is reported to the connection manager as
            // an active sense reply, if a manager is set. Every other note is ignored.
            if (velocity == 0 && note == 0 && Controller.DawControlProtocolConnectionManager != null)
                Controller.DawControlProtocolConnectionManager.ReceivedActiveSense();
        }

        public override void ReceiveNoteOff(int channel, int note, int velocity)
        {
            // Handled exactly like note-on, since in MIDI a note-on with velocity 0 and a note-off
            // are equivalent.
            if (velocity == 0 && note == 0 && Controller.DawControlProtocolConnectionManager != null)
                Controller.DawControlProtocolConnectionManager.ReceivedActiveSense();
        }

        // Aftertouch carries the touch, LED and clip state of a channel strip
        public override void ReceiveAfterTouch(int channel, int note, int pressure)
        {
            // Only the eight channel strips
            if (note <= 7)
            {
                // Get the low bits, which are the channel number
                var chan = note & 0x7;
                // Bit 4 clear selects the Fader forms of the touch, LED and clip events; bit 4 set
                // selects the plain Touched, TouchedLed and Clip events.
                var fader = (pressure & 0x10) == 0;

                // Bit 5 clear means a touch and LED report; set means a clip level report.
                if ((pressure & 0x20) == 0)
                {
                    // Touch Sense message then Led message
                    var led = (pressure & 0x40) != 0;
                    // The low four bits hold the touch value. Tracing pressure 0x4A: bit 4 is
                    // clear, so the Fader events are used; led is true; tb starts at 10, becomes
                    // 11 after the one-based shift, then 12 because the LED is on. A value of 0 is
                    // left as 0.
                    var tb = (pressure & 0xf);

                    // DAW uses a 1 base count - convert the zero-based TB to 1 base count
                    if (tb != 0) 
                        tb++;
                    // 11 with the LED on is reported as 12
                    if (tb == 11 && led)
                        tb = 12;

                    // One message raises two events, touch first and LED second, both on the strip
                    // taken from the low three bits of the note.
                    InvokeActionHandler(fader ? DawControlMessage.FaderTouched : DawControlMessage.Touched, 
                                        chan, new IntDawControlValue(tb));
                    InvokeActionHandler(fader ? DawControlMessage.FaderTouchedLed : DawControlMessage.TouchedLed, 
                                        chan, new BoolDawControlValue(led));
                }
                else
                {
                    // ClipLeds message
                    var clipLevels = (pressure & 0xf);
                    // The clip level is the raw low four bits: pressure 0x23 raises FaderClip with
                    // 3, and 0x33 raises Clip with 3.
                    InvokeActionHandler(fader ? DawControlMessage.FaderClip : DawControlMessage.Clip, 
                                        chan, new IntDawControlValue(clipLevels));
                }
            }
        }

        public override void ReceiveController(int channel, int controller, int value)
        {
            // Every controller message is traced at Verbose before it is decoded.
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ReceiveController got chan 0x{0:X}, controller 0x{1:X}, value 0x{2:X}", channel, controller, value);
            switch (controller)
            {
                // Fader MSBs indexed by channel, cached until the LSB arrives
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                    // The MSB is only cached and no event is raised here. The cached value stays
                    // in place for any later LSB on the same strip.
                    faderMsbs[controller] = value;
                    break;

                // Fader LSBs
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                case 37:
                case 38:
                case 39:
                    // The low nibble of controllers 32–39 gives strip 0–7, the same index the MSB
                    // was cached under; controller 35 gives strip 3.
                    var ind = controller & 0x0f;
                    // If no MSB has arrived yet for this strip, the array's initial 0 is used.
                    int msb = faderMsbs[ind];
                    int lsb = value;

                    // The combined position is turned into dB through the table, so positions at
                    // or above 1022 report +10 dB.
                    double db = FaderPositionToDb(HuiInterfaceHelpers.CombineLsbMsb(msb, lsb));
                    InvokeActionHandler(DawControlMessage.Fader, ind, new DoubleDawControlValue(db));
                    break;

                case 12:
                    // Select the zone addressed by the following LED message
                    activeZone = value;
                    break;
                
                case 44: 
                    // LED on/off for a switch in the selected zone
                    LedDawControlValue led;
                    // The zone chosen by the last controller 12 decides how the port value is
                    // read. In most zones bit 6 (0x40) is the LED state, and the value with only
                    // that bit cleared must equal the port number exactly.
                    switch (activeZone)
                    {
                        // TRANSPORT GROUP
                        case 14: 
                            // Transport ports start at 1; a value of 0x44 gives TcPlay with the
                            // LED on.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40) // ignore LED bit (0x40)
                            {
                                case 1:
                                    InvokeActionHandler(DawControlMessage.TcRw, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.TcFw, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.TcStop, 0, led);
                                    break;
                                case 4:
                                    InvokeActionHandler(DawControlMessage.TcPlay, 0, led);
                                    break;
                                case 5:
                                    InvokeActionHandler(DawControlMessage.TcRec, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Transport group {0}", value);
                                    break;
                            }
                            break;

                        // TRANSPORT EDIT GROUP
                        case 15:
                            // Transport edit ports start at 0, unlike the transport group above.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {
                                case 0:
                                    InvokeActionHandler(DawControlMessage.TcRtz, 0, led);
                                    break;
                                case 1:
                                    InvokeActionHandler(DawControlMessage.TcEnd, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.TcOnLine, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.TcLoop, 0, led);
                                    break;
                                case 4:
                                    InvokeActionHandler(DawControlMessage.TcPunch, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Transport Edit group {0}", value);
                                    break;
                            }
                            break;

                        // AUDITION GROUP
                        case 16:
                            // Audition ports 0–4 raise the Ea events, each with the LED state from
                            // bit 6.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {
                                case 0:
                                    InvokeActionHandler(DawControlMessage.EaAudition, 0, led);
                                    break;
                                case 1:
                                    InvokeActionHandler(DawControlMessage.EaPre, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.EaIn, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.EaOut, 0, led);
                                    break;
                                case 4:
                                    InvokeActionHandler(DawControlMessage.EaPost, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Transport Edit Audition group {0}", value);
                                    break;
                            }
                            break;

                        // SINGLE INSTANCE SWITCHES
                        case 22:
                            // Only bit 6 is cleared, so ports 0 and 2 share the timecode behaviour
                            // and port 3 is rude solo. Other ports fall through without an event
                            // or a trace.
                            switch (value & ~0x40)
                            {
                                case 0:
                                case 2:
                                    // The drop-frame flag is updated, then the stored digits are
                                    // formatted and raised again, so the display changes separator
                                    // without new timecode data.
                                    if (0 == timecodeSource)
                                    {
                                        // bit 6 indicates drop-frame or non-drop mode
                                        dropFrame = (value & 0x40) > 0;
                                        var str = FormatTimecode(timecodeBytes, dropFrame);
                                        InvokeActionHandler(DawControlMessage.Timecode, 0, new StringDawControlValue(str));
                                    }
                                    break;
                                case 3:
                                    led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                                    InvokeActionHandler(DawControlMessage.SiRudesolo, 0, led);
                                    break;
                            }
                            break;
                  
                        // AE (Auto Enable) GROUP
                        case 23:
                            // Auto enable ports 0–5, each reported with the LED state from bit 6.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {                              
                                case 0:
                                    InvokeActionHandler(DawControlMessage.AePlugin, 0, led);
                                    break;
                                case 1: 
                                    InvokeActionHandler(DawControlMessage.AePan, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.AeFader, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.AeSendmute, 0, led);
                                    break;
                                case 4: 
                                    InvokeActionHandler(DawControlMessage.AeSend, 0, led);
                                    break;
                                case 5:
                                    InvokeActionHandler(DawControlMessage.AeMute, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Auto Enable group {0}", value);
                                    break;
                            }
                            break;

                        // AM Mode GROUP
                        case 24:
                            // Automation mode ports 0–5, each reported with the LED state from bit
                            // 6.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {                               
                                case 0: 
                                    InvokeActionHandler(DawControlMessage.AmTrim, 0, led);
                                    break;
                                case 1: 
                                    InvokeActionHandler(DawControlMessage.AmLatch, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.AmRead, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.AmOff, 0, led);
                                    break;
                                case 4: 
                                    InvokeActionHandler(DawControlMessage.AmWrite, 0, led);
                                    break;
                                case 5:
                                    InvokeActionHandler(DawControlMessage.AmTouch, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Auto Mode switches group {0}", value);
                                    break;
                            }
                            break;

                        // STATUS/GROUP GROUP
                        case 25:
                            // Status and group ports 0–5.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {                                                               
                                case 0:
                                    InvokeActionHandler(DawControlMessage.StPhase, 0, led);
                                    break;
                                case 1:
                                    InvokeActionHandler(DawControlMessage.StMonitor, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.StAuto, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.StSuspend, 0, led);
                                    break;
                                case 4:
                                    InvokeActionHandler(DawControlMessage.StCreate, 0, led);
                                    break;
                                case 5:
                                    InvokeActionHandler(DawControlMessage.StGroup, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Status/Group switches group {0}", value);
                                    break;
                            }
                            break;

                        // EDIT GROUP
                        case 26:
                            // Edit ports 0–5; values above 5 are traced at Verbose and otherwise
                            // ignored.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {                                                               
                                case 0: 
                                    InvokeActionHandler(DawControlMessage.EdPaste, 0, led);
                                    break;
                                case 1: 
                                    InvokeActionHandler(DawControlMessage.EdCut, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.EdCapture, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.EdDelete, 0, led);
                                    break;
                                case 4:
                                    InvokeActionHandler(DawControlMessage.EdCopy, 0, led);
                                    break;
                                case 5:
                                    InvokeActionHandler(DawControlMessage.EdSeper, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Status/Group switches group {0}", value);
                                    break;
                            }
                            break;

                        // FUNCTION KEY GROUP
                        case 27:
                            // Eight function keys on ports 0–7; a value of 0x47 lights F8.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {                                                               
                                case 0: 
                                    InvokeActionHandler(DawControlMessage.F1, 0, led);
                                    break;
                                case 1: 
                                    InvokeActionHandler(DawControlMessage.F2, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.F3, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.F4, 0, led);
                                    break;
                                case 4: 
                                    InvokeActionHandler(DawControlMessage.F5, 0, led);
                                    break;
                                case 5: 
                                    InvokeActionHandler(DawControlMessage.F6, 0, led);
                                    break;
                                case 6:
                                    InvokeActionHandler(DawControlMessage.F7, 0, led);
                                    break;
                                case 7:
                                    InvokeActionHandler(DawControlMessage.F8, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in function key group {0}", value);
                                    break;
                            }
                            break;

                        // PLUGIN CONTROL GROUP
                        case 28:
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {                                
                                // Ports 8 to 11 are accepted without an event or a trace, unlike
                                // other unknown ports.
                                case 8:
                                case 9:
                                case 10:
                                case 11:
                                    break;
                                case 0: 
                                    InvokeActionHandler(DawControlMessage.AsUkn1, 0, led);
                                    break;
                                case 1: 
                                    InvokeActionHandler(DawControlMessage.AsAssign, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.AsSel1, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.AsSel2, 0, led);
                                    break;
                                case 4: 
                                    InvokeActionHandler(DawControlMessage.AsSel3, 0, led);
                                    break;
                                case 5: 
                                    InvokeActionHandler(DawControlMessage.AsSel4, 0, led);
                                    break;
                                case 6:
                                    InvokeActionHandler(DawControlMessage.AsBypass, 0, led);
                                    break;
                                case 7:
                                    InvokeActionHandler(DawControlMessage.AsCompare, 0, led);
                                    break;

                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Plugin Ctrl group {0}", value);
                                    break;
                            }
                            break;
                 
                        // BANK/CHANNEL GROUP
                        case 10:
                            // Bank and channel ports 0–3; any higher port is traced and ignored.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {                                
                                case 0: 
                                    InvokeActionHandler(DawControlMessage.CsChand, 0, led);
                                    break;
                                case 1: 
                                    InvokeActionHandler(DawControlMessage.CsBankd, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.CsChanu, 0, led);
                                    break;
                                case 3: 
                                    InvokeActionHandler(DawControlMessage.CsBanku, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Bank/Channel group {0}", value);
                                    break;
                            }
                            break;
                 
                        // CURSOR TRANSPORT GROUP 
                        case 13:
                            // Cursor and transport ports 0–6; port 5 raises CurScrub and port 6
                            // raises TcShuttle.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {                               
                                case 0: 
                                    InvokeActionHandler(DawControlMessage.CursorDown, 0, led);
                                    break;
                                case 1: 
                                    InvokeActionHandler(DawControlMessage.CursorLeft, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.CursorMode, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.CursorRight, 0, led);
                                    break;
                                case 4: 
                                    InvokeActionHandler(DawControlMessage.CursorUp, 0, led);
                                    break;
                                case 5: 
                                    InvokeActionHandler(DawControlMessage.CurScrub, 0, led);
                                    break;
                                case 6:
                                    InvokeActionHandler(DawControlMessage.TcShuttle, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Cursor/Transport group {0}", value);
                                    break;
                            }
                            break;
                         
                        // WINDOW GROUP
                        case 9:
                            // Window ports 0–5; port 0 is Mix and port 1 is Edit.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {                                
                                case 0: 
                                    InvokeActionHandler(DawControlMessage.WsMix, 0, led);
                                    break;
                                case 1: 
                                    InvokeActionHandler(DawControlMessage.WsEdit, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.WsTrans, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.WsMem, 0, led);
                                    break;
                                case 4: 
                                    InvokeActionHandler(DawControlMessage.WsStatus, 0, led);
                                    break;
                                case 5: 
                                    InvokeActionHandler(DawControlMessage.WsAlt, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Window group {0}", value);
                                    break;
                            }
                            break;

                        // SEND SELECT GROUP
                        case 11:
                            // Sends run from E down to A as the port number rises, so port 3 is
                            // send E and port 7 is send A.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {                                
                                case 0: 
                                    InvokeActionHandler(DawControlMessage.CsOutput, 0, led);
                                    break;
                                case 1: 
                                    InvokeActionHandler(DawControlMessage.CsInput, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.CsPan, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.CsSendE, 0, led);
                                    break;
                                case 4: 
                                    InvokeActionHandler(DawControlMessage.CsSendD, 0, led);
                                    break;
                                case 5: 
                                    InvokeActionHandler(DawControlMessage.CsSendC, 0, led);
                                    break;
                                case 6:
                                    InvokeActionHandler(DawControlMessage.CsSendB, 0, led);
                                    break;
                                case 7:
                                    InvokeActionHandler(DawControlMessage.CsSendA, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Send Select group {0}", value);
                                    break;
                            }
                            break;

                        // KEYBOARD GROUP
                        case 8:
                            // Keyboard modifier ports 0–7, including the Ctrl and Shift keys used
                            // by the outgoing compound commands.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {                                
                                case 0: 
                                    InvokeActionHandler(DawControlMessage.EdCtrl, 0, led);
                                    break;
                                case 1: 
                                    InvokeActionHandler(DawControlMessage.EdShift, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.EdMode, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.EdUndo, 0, led);
                                    break; 
                                case 4: 
                                    InvokeActionHandler(DawControlMessage.EdAlt, 0, led);
                                    break;
                                case 5: 
                                    InvokeActionHandler(DawControlMessage.EdOption, 0, led);
                                    break;
                                case 6:
                                    InvokeActionHandler(DawControlMessage.EdTool, 0, led);
                                    break;
                                case 7:
                                    InvokeActionHandler(DawControlMessage.EdSave, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Keyboard group {0}", value);
                                    break;
                            }
                            break;

                        // ASSIGN SELECT GROUP
                        case 12:
                            // Assign select ports 0–6; port 1 is the Default key that FaderToZero
                            // holds when sending.
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            switch (value & ~0x40)
                            {                                
                                case 0: 
                                    InvokeActionHandler(DawControlMessage.CsAssign, 0, led);
                                    break;
                                case 1: 
                                    InvokeActionHandler(DawControlMessage.CsDefault, 0, led);
                                    break;
                                case 2:
                                    InvokeActionHandler(DawControlMessage.CsSuspend, 0, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.CsFlip, 0, led);
                                    break;
                                case 4: 
                                    InvokeActionHandler(DawControlMessage.CsMute, 0, led);
                                    break;
                                case 5: 
                                    InvokeActionHandler(DawControlMessage.CsBypass, 0, led);
                                    break;
                                case 6:
                                    InvokeActionHandler(DawControlMessage.CsRdyall, 0, led);
                                    break;
                                default:
                                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Assign Select group {0}", value);
                                    break;
                            }
                            break;
             
                        // CHANNEL STRIPS: the zone is the channel, the low bits select the switch
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                            // In these zones the zone number itself is the strip, 0–7.
                            var chan = activeZone & 0x7;
                            led = ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff;
                            // Bits 5 and 6 are both cleared here because port 4 keeps the
                            // automation mode in them, so 0x61 still reads as port 1, Select, with
                            // the LED on.
                            switch (value & ~0x60)
                            {
                                case 1: 
                                    InvokeActionHandler(DawControlMessage.Select, chan, led);
                                    break;
                                case 2: 
                                    InvokeActionHandler(DawControlMessage.Cut, chan, led);
                                    break;
                                case 3:
                                    InvokeActionHandler(DawControlMessage.Solo, chan, led);
                                    break;
                                case 4:
                                    // Automation mode in bits 5 and 6
                                    DawAutoMode? mode = null;

                                    // For 0x64 the port is 4 and bits 5–6 are 0x60, giving Write;
                                    // 0x24 gives Read and 0x04 gives Trim.
                                    switch (value & 0x60)
                                    {
                                        case 0x00:                                        
                                            mode = DawAutoMode.Trim;
                                            break;
                                        case 0x20:
                                            mode = DawAutoMode.Read;
                                            break;
                                        case 0x40: 
                                            mode = DawAutoMode.Latch;
                                            break;
                                        case 0x60: 
                                            mode = DawAutoMode.Write;
                                            break;
                                        default:
                                            TraceSource.TraceEvent(TraceEventType.Error, 0, "Received unsupported auto mode value {0}", value);
                                            break;
                                    }
                                    if (mode != null)
                                    {
                                        // Port 4 raises only the mode event, with no LED event.
                                        InvokeActionHandler(DawControlMessage.AutoMode, chan, 
                                            new EnumDawControlValue<DawAutoMode>(mode.Value));
                                    }
                                    break;
                                case 5: 
                                    InvokeActionHandler(DawControlMessage.ChVsel, chan, led);
                                    break;
                                case 6: 
                                    InvokeActionHandler(DawControlMessage.Insert, chan, led);
                                    break;
                                case 7: 
                                    InvokeActionHandler(DawControlMessage.Recrdy, chan, led);
                                    break;
                                default:
                                    // Port 0, and any port above 7, is traced as an error.
                                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Undefined switch on channel {0} ", value);
                                    break;
                            }
                            break;

                        // Unrecognized zones
                        default:
                            // Zones with no case raise nothing and are not traced.
                            break;
                    }
                    break;

                // VPOT VALUES
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                    // Controllers 16–23 map to strips 0–7 by clearing bit 4. The full raw value is
                    // passed as the position, and bit 6 of the same value is raised separately as
                    // the VPOT LED state.
                    InvokeActionHandler(DawControlMessage.ChVpot, controller &~0x10, new IntDawControlValue(value));
                    InvokeActionHandler(DawControlMessage.ChVpotLed, controller &~0x10, 
                                        ((value & 0x40) != 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff);
                    break;

                // DSP VPOTS
                case 24:
                    // DSP knob values keep only the low six bits, so bit 6 is dropped; all four
                    // knobs are reported on channel 0.
                    InvokeActionHandler(DawControlMessage.DspKnob1, 0, new IntDawControlValue(value & 0x3f));
                    break;
                case 25:
                    InvokeActionHandler(DawControlMessage.DspKnob2, 0, new IntDawControlValue(value & 0x3f));
                    break;
                case 26:
                    InvokeActionHandler(DawControlMessage.DspKnob3, 0, new IntDawControlValue(value & 0x3f));
                    break; 
                case 27: // DSP Knob 4
                    InvokeActionHandler(DawControlMessage.DspKnob4, 0, new IntDawControlValue(value & 0x3f));
                    break;

                // Unrecognized messages
                default:
                    // Other controllers are dropped; only the Verbose dump at the top of the
                    // method records them.
                    break;
            }
        }

        public override void ReceiveQuarterFrame(byte[] data)
        {
            /* Not used in HUI */
        }

        public override void ReceiveRealtimeSystemExclusive(byte[] data)
        {
            /* Not used in HUI */
        }

        /// <summary>
        /// Byte 5 chooses the message kind and byte 6 is its first argument. Unknown kinds fall out
        /// of the switch with no event.
        /// </summary>
        public override void ReceiveDawSystemExclusive(byte[] data)
        {
            var dataLength = data.Length;
            // A message shorter than 7 bytes, or one whose bytes 3 and 4 do not hold the expected
            // header values, is dropped without a trace.
            if (dataLength < 7 || data[3] != 0x05 || data[4] != 0x00)
                return;

            switch (data[5])
            {
                // Channel name
                case 0x10:
                    {
                        // Extract name bytes, see if they are legal
                        var nameBytes = new byte[ChannelNameLength + 7]; // 11
                        // 7 is the position of the first actual label char
                        if (dataLength <= 7)
                        {
                            // Reached when the message ends right after the strip index byte,
                            // leaving no name character to copy.
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "Received invalid chan/centre scrib DAW SysEx with length {0}", dataLength);
                            return;
                        }

                        // Copies at most four characters. A shorter tail copies only what is
                        // there, and the rest of the zeroed buffer acts as the terminator.
                        Array.Copy(data, 7, nameBytes, 0, Math.Min(ChannelNameLength, dataLength - 7));
                        nameBytes[ChannelNameLength] = 0; // Names are at most 4 chars

                        // A name with any non-printable byte before its terminator is rejected
                        // whole; the stored name is left unchanged and no event is raised.
                        if (!IsValidLabel(nameBytes))
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "SysEx chan name invalid: {0}", nameBytes.AsString(false));
                            return;
                        }
                        // Strip index 0–7 sets that strip's name, 8 sets the centre scribble, and
                        // any larger index is ignored after validation. For example,
                        // 'K','i','c','k' at bytes 7 to 10 with index 2 names strip 2 Kick.
                        var chan = data[6];
                        if (chan < 8)
                        {
                            channelNames[chan] = BytesToString(nameBytes);
                            // The stored name is updated before the event, so the dictionary
                            // always matches the last raised name for that strip.
                            InvokeActionHandler(DawControlMessage.ChName, chan, new StringDawControlValue(channelNames[chan]));
                        }
                        else if (chan == 8)
                        {
                            centreScribble = BytesToString(nameBytes);                         
                            InvokeActionHandler(DawControlMessage.CentreScrib, 0, new StringDawControlValue(centreScribble));
                        }
                    }
                    break;

                // Centre labels
                case 0x12:
                    {
                        // Label parsing starts at byte 6, which must be the index of the first
                        // label.
                        HandleCentreLabels(data, 6, dataLength);
                    }
                    break;

                // Timecode
                case 0x11:
                    if (timecodeSource == 0)
                    {
                        // Timecode digits are stored in reverse order of arrival
                        int timecodeIndex = 9;
                        // Bytes from position 6 fill the buffer from index 9 downwards, so the
                        // first arriving byte ends up rightmost in the formatted string. Bytes
                        // beyond ten are traced one by one and dropped. With fewer than ten bytes,
                        // the lower slots keep digits from earlier messages.
                        for (int j = 6; j < dataLength; ++j)
                        {
                            if (timecodeIndex >= 0)
                                timecodeBytes[timecodeIndex--] = data[j];
                            else
                                TraceSource.TraceEvent(TraceEventType.Error, 0, "TimeCode data too long: {0}", dataLength);
                        }
                        // The drop-frame flag last set through zone 22 decides the separators.
                        var str = FormatTimecode(timecodeBytes, dropFrame);
                        InvokeActionHandler(DawControlMessage.Timecode, 0, new StringDawControlValue(str));
                    }
                    
                    break;
            }
        }

        /// <summary>
        /// Split the centre label SysEx into labels, each preceded by its label index, and raise them
        /// </summary>
        /// <param name="data"></param>
        /// <param name="start">starting data position</param>
        /// <param name="length">array length</param>
        private void HandleCentreLabels(byte[] data, int start, int length)
        {
            // One buffer serves every label. Each finished label gets a zero written after its
            // last character, so stale bytes from a longer earlier label are not read.
            var rawStringData = new byte[MaxLabelLength]; 
            int strPos = 0; 
            int dataIndex = start;
            // -1 means no label index has been seen yet, so text before the first index byte is
            // dropped.
            int labelPos = -1;

            while(dataIndex < length)
            {
                bool lastChar;
                var ch = data[dataIndex++];
                // Bytes 32 to 127 are label text. Any other byte ends the current label and is
                // itself taken as the index of the next one.
                if (ch >= 32 && ch <= 127)
                {
                    // Ascii range, add to the string
                    if (strPos < rawStringData.Length)
                    {
                        rawStringData[strPos++] = ch;
                    }
                    else
                    {
                        // A label over 40 characters stops parsing of the rest of the message;
                        // labels already raised from this message stay in effect.
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "HandleCentreLabels: label length too long.");
                        return;
                    }

                    // Text that runs to the end of the data also finishes the label, after its
                    // last character has been added.
                    lastChar = dataIndex == length;
                }
                else
                {
                    lastChar = true;
                }

                // Last char - assemble the string
                if (lastChar)
                {
                    // Only indices 0–7 are raised; a label after any other index byte is
                    // discarded. Example: bytes 0x00, 'E','Q', 0x01, 'D','y','n' raise CsLabel1 as
                    // EQ and CsLabel2 as Dyn. The first 0x00 only opens label 0, since nothing was
                    // pending.
                    if ((labelPos >= 0) && (labelPos <= 7))
                    {
                        // When a label fills all 40 bytes there is no room for a terminator, and
                        // BytesToString reads the full buffer.
                        if (strPos < rawStringData.Length) 
                            rawStringData[strPos] = 0;

                        // The stored label is updated before the event, so the dictionary holds
                        // the last raised text for each index.
                        centreLabels[labelPos] = BytesToString(rawStringData);
                        switch (labelPos)
                        {
                            case 0:
                                InvokeActionHandler(DawControlMessage.CsLabel1, 0, new StringDawControlValue(centreLabels[0]));
                                break;
                            case 1:
                                InvokeActionHandler(DawControlMessage.CsLabel2, 0, new StringDawControlValue(centreLabels[1]));
                                break;
                            case 2:
                                InvokeActionHandler(DawControlMessage.CsLabel3, 0, new StringDawControlValue(centreLabels[2]));
                                break;
                            case 3:
                                InvokeActionHandler(DawControlMessage.CsLabel4, 0, new StringDawControlValue(centreLabels[3]));
                                break;
                            case 4:
                                InvokeActionHandler(DawControlMessage.CsLabel5, 0, new StringDawControlValue(centreLabels[4]));
                                break;
                            case 5:
                                InvokeActionHandler(DawControlMessage.CsLabel6, 0, new StringDawControlValue(centreLabels[5]));
                                break;
                            case 6:
                                InvokeActionHandler(DawControlMessage.CsLabel7, 0, new StringDawControlValue(centreLabels[6]));
                                break;
                            case 7:
                                InvokeActionHandler(DawControlMessage.CsLabel8, 0, new StringDawControlValue(centreLabels[7]));
                                break;
                        }
                    }
                    // The byte that ended the label becomes the next index. When the label ended
                    // at the end of the data, this is a text character above 7, so nothing more is
                    // raised.
                    labelPos = ch;
                    strPos = 0;
                }
            }
        }

        /// <summary>
        /// Return ASCII string of the bytes
        /// (stop at zero char, standard NULL-terminated str behavior)
        /// </summary>
        /// <param name="bytes">ASCII character array</param>
        private static string BytesToString(byte[] bytes)
        {
            // Stops at the first zero, so a buffer with no zero converts whole and a leading zero
            // gives an empty string. Encoding.ASCII turns bytes above 127 into a question mark.
            var bytesLength = bytes.Length;
            int i = 0;
            for (; i < bytesLength; ++i)
            {
                if (bytes[i] == 0)
                    break;
            }
            return Encoding.ASCII.GetString(bytes, 0, i);
        }

        /// <summary>
        /// Check that the label holds only printable characters up to its NULL terminator
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns>true if the label is valid</returns>
        private static bool IsValidLabel(byte[] bytes)
        {
            // Checking ends at the first zero, so bytes after the terminator are never examined.
            // An empty label counts as valid, as does one with no terminator whose bytes are all
            // printable.
            var bytesLength = bytes.Length;
            for (var i = 0; i < bytesLength; ++i)
            {
                var ch = bytes[i];
                if (ch == 0)
                    return true; // Label terminated with NULL
                if (!IsPrintable(ch))
                    return false; // rejected, out of printable range
            }
            return true;
        }

        /// <summary>
        /// Check whether the char is printable ASCII
        /// </summary>
        /// <param name="ch"></param>
        /// <returns>Yes/No</returns>
        private static bool IsPrintable(byte ch)
        {
            // Accepts 32 to 126, so control codes and 127 are not printable.
            return (ch >= 32) && (ch <= 126);
        }

        /// <summary>
        /// Builds a fixed ten-character string from right to left. Digits are read from index 9
        /// down to 0, each output character lands one place further left, and the loop stops as
        /// soon as the leftmost position is filled. Positions never written stay as spaces. The
        /// separator is '|' in drop-frame mode and ':' otherwise.
        /// </summary>
        private static string FormatTimecode(byte[] digits, bool useDropFrame)
        {
            var chars = new char[10];
            for (int n = 0; n < TimecodeLength; n++)
            {
                chars[n] = ' ';
            }
            var p = 9;
            for (var i = 9; i >= 0; i--)
            {
                // A byte of 0x30 is tested before the printable check, so it never appears as a
                // character. It writes a separator with a space to its left, taking two positions.
                if (digits[i] == 0x30)
                {
                    if (useDropFrame)
                        chars[p--] = '|';
                    else
                        chars[p--] = ':';
                    if (p == -1)
                        break;
                    chars[p--] = ' ';
                    if (p == -1)
                        break;
                }
                else if (IsPrintable(digits[i]))
                {
                    // Other printable bytes are copied as they are, one position each.
                    chars[p--] = Convert.ToChar(digits[i]);
                    if (p == -1)
                        break;
                }
                else
                {
                    // The 0x10 bit adds a separator before the digit
                    if ((digits[i] & 0x10) != 0) 
                    {
                        if (useDropFrame)
                            chars[p--] = '|';
                        else
                            chars[p--] = ':';
                        if (p == -1)
                            break;
                    }
                    // The low four bits become the digit, and any separator written just before it
                    // sits to its right. Without drop-frame, digits[9] = 0x02 and digits[8] = 0x13
                    // put '2' at position 9, ':' at 8 and '3' at 7, so the string ends in 3:2.
                    chars[p--] = Convert.ToChar((digits[i] & 0x0F) + '0');
                    if (p == -1)
                        break;
                }
            }
            // Bytes still unread when the ten positions are full are ignored.
            return new string(chars);
        }

        #endregion

    }
}
