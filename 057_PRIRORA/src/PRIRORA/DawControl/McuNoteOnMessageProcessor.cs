using System;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// This class receive MIDI messages from a Daw emulatorwhich can be converted to MCU note on (for LED display type usages)
    /// It's purpose is to take a Note-on value, convert it to a previously-registered DawControlMessage type (so we can tell if it is, for example, a 'pan change' in terms of the display state
    /// ) and then convert the lit status of the LED back into an appropriate DawControlValue, so that the data can be sent on to the rest of the OS / to the LED display
    /// It exists separately so that it could be used by new MCU clone protocols.
    /// </summary>
    public class McuNoteOnMessageProcessor
    {
        // slightly hacky: create a new severity trace source for this class so that 
        // we can alter the severity independently of the other MCU classes.
        private static readonly SeverityTraceSource Tracesource = new SeverityTraceSource(nameof(McuNoteOnMessageProcessor), SourceLevels.Warning);

        private readonly DawProtocolHandler protocolHandler;
        private readonly McuNoteOnMidiCodeLookup noteOnMidiCodeLookup;
        private readonly McuTimecodeMessageProcessor timecodeProcessor;

        public McuNoteOnMessageProcessor(DawProtocolHandler handler, McuNoteOnMidiCodeLookup midiCodeLookup, McuTimecodeMessageProcessor timecodeProcessor)
        {
            protocolHandler = handler;
            noteOnMidiCodeLookup = midiCodeLookup;
            this.timecodeProcessor = timecodeProcessor;
            protocolHandler.DawActionHandlerInstalled += OnDawActionRegistered;
        }

        /// <summary>
        /// Convert an integer note velocity into an LED colour value (off/on/flashing)
        /// </summary>
        private static LedDawControlValue GetLedDataFromSecondByteOfNoteOnMsg(int noteVel)
        {
            // Velocity 1 means flashing, zero or below means off, and every other value means on.
            if (noteVel == 1)
            {
                return LedDawControlValue.LedFlash;
            }
            if (noteVel <= 0)
            {
                return LedDawControlValue.LedOff;
            }
            return LedDawControlValue.LedOn;
        }

        /// <summary>
        /// If we're a midi timecode master, create SMPTE and Bar|Beat timecode midi note handlers for 
        /// timecode callbacks in units of SMPTE and Bar|Beat - otherwise this does nothing.
        /// </summary>
        private void OnDawActionRegistered(object o, EventArgs e)
        {
            // Timecode handlers are only registered on the master; this runs each time an action
            // handler is installed.
            if (protocolHandler.IsMaster)
            {
                protocolHandler.RegisterCallback(DawControlMessage.SiTimecode, 0, timecodeProcessor.ProcessSmpteNoteOnLedData, null);
                protocolHandler.RegisterCallback(DawControlMessage.SiBarBeats, 0, timecodeProcessor.ProcessBarBeatNoteOnLedData, null);
            }
        }

        /// <summary>
        /// Receive a Midi NoteOn message and update the LED state appropriately in the application
        /// </summary>
        public void ProcessNoteOn(int note, int velocity)
        {
            Tracesource.TraceEvent(TraceEventType.Information, 0, "ProcessNoteOn called with note={0:x} vel={1:x}", note, velocity);
            LedDawControlValue ledData = GetLedDataFromSecondByteOfNoteOnMsg(velocity);

            // convert the note number back into a Daw Control message and index
            ControlMessageAndIndex noteOnMessage = noteOnMidiCodeLookup.GetControlMessageForNoteOnValue(note);
            // Notes without a registered control are traced and dropped.
            if (noteOnMessage == null)
            {
                Tracesource.TraceEvent(TraceEventType.Error, 0, $"ProcessNoteOn could not find valid handler parameters for note={note:x} vel={velocity:x}");
            }
            else
            {
                protocolHandler.InvokeActionHandler(noteOnMessage.MessageType, noteOnMessage.Index, ledData);
            }
        }
    }
}
