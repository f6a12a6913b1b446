/*
 * Translates DawControlMessage values into MIDI for the control surface and turns incoming MIDI
 * back into actions. SendMessage maps each message to a single MIDI event built with
 * McuInterfaceHelpers: a note-on for strip and global buttons, a controller for the V-pot and jog
 * wheel, and a pitch wheel for fader position. It adds that event to a MidiSequence and hands the
 * sequence to SendMidiMsgsToPort. Incoming, only note-on is interpreted: the note is matched
 * against five strip button kinds, and each match goes to InvokeActionHandler with the decoded
 * strip channel. The other receive callbacks do nothing.
 */
using System.Collections.Generic;

namespace PRIRORA.IpMidi.Daw
{
    /// <summary>
    /// Relies on Controller, SendMidiMsgsToPort and InvokeActionHandler from DawProtocolHandler,
    /// since none of them is declared here.
    /// </summary>
    public class McuProtocolHandler : DawProtocolHandler
    {
        public McuProtocolHandler(IDawControlInterface controller)
        {
            // Stores the control interface; the constructor does no other setup.
            Controller = controller;
        }

        /// <summary>
        /// Performs the specified daw control action.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="msg">The MSG.</param>
        /// <param name="value">The value.</param>
        public override void SendMessage(int channel, DawControlMessage msg, DawControlValue value)
        {
            // Only an IntDawControlValue carries a number, so a null value or any other value type
            // falls back to 0, which the button cases below send as a release with velocity 0.
            var intValue = (value as IntDawControlValue)?.Value ?? 0;

            // Each case adds at most one event to this sequence, and the sequence is sent once
            // after the switch.
            var sequence = new Midi.MidiSequence();
            switch (msg)
            {
                // These are per-strip buttons: the strip channel is added to the base note from
                // McuCode, so strip 3 uses base plus 3. They all go out on MIDI channel 0, and any
                // non-zero value becomes velocity 127.
                case (DawControlMessage.Solo):
                case (DawControlMessage.Cut):
                case (DawControlMessage.Recrdy):
                case (DawControlMessage.ChVsel):
                case (DawControlMessage.SelSw):
                case (DawControlMessage.Touched):
                    sequence.Add(new Midi.NoteOn(0, (int)channel + McuInterfaceHelpers.McuCode(msg), intValue != 0 ? 127 : 0));
                    break;

                // The V-pot controller number is channel OR 0x10, which for channels 0 to 15
                // equals 16 plus the channel, so channel 2 gives 0x12.
                case (DawControlMessage.ChVpot):
                    // Both EncodeVpot arguments end up with the same number, because nothing
                    // changes the copy before it is used.
                    var preTranslateIntValue = intValue;
                    sequence.Add(new Midi.Cc(0, (int)channel | 0x10, McuInterfaceHelpers.EncodeVpot(intValue, preTranslateIntValue)));
                    break;

                case (DawControlMessage.FaderPos):
                    // The shift left by 4 lets a value up to 1023 fill the 14-bit pitch wheel
                    // range. For example, 1023 becomes 16368, which splits into LSB 16368 & 0x7f =
                    // 112 and MSB 16368 >> 7 = 127.
                    intValue <<= 4;
                    // Unlike the buttons, the fader uses the strip number as the MIDI channel
                    // rather than as a note offset.
                    sequence.Add(new Midi.PitchWheel((int)channel, intValue & 0x7f, intValue >> 7));
                    break;

                // The jog wheel goes out as controller 0x3c on channel 0, and as with the V-pot,
                // EncodeJogWheel receives the same number twice.
                case (DawControlMessage.JogWheel):
                    var encode = intValue;
                    sequence.Add(new Midi.Cc(0, 0x3c, McuInterfaceHelpers.EncodeJogWheel(intValue, encode)));
                    break;

                // These are global buttons: the note is McuCode(msg) with no channel offset, so
                // the channel argument has no effect on them.
                case (DawControlMessage.TcRw):
                case (DawControlMessage.TcFw):
                case (DawControlMessage.TcStop):
                case (DawControlMessage.TcPlay):
                case (DawControlMessage.TcRec):
                case (DawControlMessage.TcScrub):
                case (DawControlMessage.CsZoom):
                case (DawControlMessage.TcCycle):
                case (DawControlMessage.TcDrop):
                case (DawControlMessage.TcReplace):
                case (DawControlMessage.TcClick):
                case (DawControlMessage.TcSolo):
                case (DawControlMessage.CursorUp):
                case (DawControlMessage.CursorDown):
                case (DawControlMessage.CursorLeft):
                case (DawControlMessage.CursorRight):
                case (DawControlMessage.AssignTrack):
                case (DawControlMessage.AssignSend):
                case (DawControlMessage.AssignPanSur):
                case (DawControlMessage.AssignPlugin):
                case (DawControlMessage.AssignEQ):
                case (DawControlMessage.AssignInst):
                case (DawControlMessage.BanksBankLeft):
                case (DawControlMessage.BanksBankRight):
                case (DawControlMessage.BanksChanLeft):
                case (DawControlMessage.BanksChanRight):
                case (DawControlMessage.GlobalView):
                case (DawControlMessage.NameVal):
                case (DawControlMessage.SmpteBeats):
                case (DawControlMessage.F1):
                case (DawControlMessage.F2):
                case (DawControlMessage.F3):
                case (DawControlMessage.F4):
                case (DawControlMessage.F5):
                case (DawControlMessage.F6):
                case (DawControlMessage.F7):
                case (DawControlMessage.F8):
                case (DawControlMessage.ViewMidiTracks):
                case (DawControlMessage.ViewInputs):
                case (DawControlMessage.ViewAudioTracks):
                case (DawControlMessage.ViewAudioInst):
                case (DawControlMessage.ViewAux):
                case (DawControlMessage.ViewBusses):
                case (DawControlMessage.ViewOutputs):
                case (DawControlMessage.ViewUser):
                case (DawControlMessage.Group):
                case (DawControlMessage.Save):
                case (DawControlMessage.Undo):
                case (DawControlMessage.Cancel):
                case (DawControlMessage.Enter):
                case (DawControlMessage.Marker):
                case (DawControlMessage.Nudge):
                case (DawControlMessage.UserA):
                case (DawControlMessage.UserB):
                case (DawControlMessage.EdCtrl):
                case (DawControlMessage.EdShift):
                case (DawControlMessage.EdAlt):
                case (DawControlMessage.EdOption):
                case (DawControlMessage.AmTrim):
                case (DawControlMessage.AmLatch):
                case (DawControlMessage.AmRead):
                case (DawControlMessage.AmWrite):
                case (DawControlMessage.AmTouch):
                case (DawControlMessage.CsFlip):
                    sequence.Add(new Midi.NoteOn(0, McuInterfaceHelpers.McuCode(msg), intValue != 0 ? 127 : 0));
                    break;

                //Responses
                case (DawControlMessage.ConnectionQuery):
                    //Nothing
                    break;

                // Identifiers without a case, such as Insert, AutoSw, TcNudgeUp or FootPlay, are
                // only logged to the console and add nothing to the sequence.
                default:
                    System.Console.WriteLine("Error: unknown MCU message!");
                    break;
            }

            // This runs on every path, so ConnectionQuery and unhandled messages still pass an
            // empty sequence to SendMidiMsgsToPort.
            SendMidiMsgsToPort(sequence);
        }

        /// <summary>
        /// Receives and interprets a note on MIDI message.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="note">The note.</param>
        /// <param name="velocity">The velocity.</param>
        public override void ReceiveNoteOn(int channel, int note, int velocity)
        {
            // Velocity 127 or 1 counts as pressed, while 0 and every other velocity count as
            // released; the channel argument is not used.
            var pressed = new BoolDawControlValue(velocity == 127 || velocity == 1);
            // The five strip button kinds are tried in this order, and a new list is built on each
            // call.
            new List<DawControlMessage> { DawControlMessage.Recrdy, DawControlMessage.Solo, DawControlMessage.Cut, DawControlMessage.SelSw, DawControlMessage.ChVsel, }.ForEach(
                message =>
                {
                    int portChan;
                    // TryDecodeNote decides whether the note belongs to this button kind and, if
                    // so, yields the strip channel. If several kinds match, the handler runs once
                    // for each of them in list order.
                    if (McuInterfaceHelpers.TryDecodeNote(note, message, out portChan))
                    {
                        // Every match receives the same pressed value object.
                        InvokeActionHandler(message, portChan, pressed);
                    }
                });
        }

        /// <summary>
        /// Receives and interprets a note off MIDI message.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="note">The note.</param>
        /// <param name="velocity">The velocity.</param>
        public override void ReceiveNoteOff(int channel, int note, int velocity)
        {
        }

        /// <summary>
        /// Receives and interprets a pitch wheel MIDI message.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="note">The note.</param>
        /// <param name="velocity">The velocity.</param>
        public override void ReceivePitchWheel(int channel, int note, int velocity)
        {
        }

        /// <summary>
        /// Receives and interprets a channel pressure MIDI message.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="note">The note.</param>
        public override void ReceiveChannelPressure(int channel, int note)
        {
        }

        /// <summary>
        /// Receives and interprets a controller MIDI message.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="note">The note.</param>
        /// <param name="velocity">The velocity.</param>
        public override void ReceiveController(int channel, int note, int velocity)
        {
        }

        /// <summary>
        /// Receives and interprets a quarter frame MIDI message.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void ReceiveQuarterFrame(byte[] data)
        {
        }

        /// <summary>
        /// Receives and interprets a realtime system exclusive MIDI message.
        /// </summary>
        /// <param name="data">The sysex data.</param>
        public override void ReceiveRealtimeSystemExclusive(byte[] data)
        {
        }

        /// <summary>
        /// Receives and interprets a system exclusive MIDI message of type DAW.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void ReceiveDawSystemExclusive(byte[] data)
        {
        }
    }
}
