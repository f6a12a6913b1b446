/*
 * Base for the MCU note-on tables: each subclass passes one fixed map, and a lookup returns its
 * entry or null.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl
{
    public abstract class McuMidiCodeDictionary
    {
        /// <summary>
        /// Lies far above the MIDI note range of 0 to 127, so it cannot be mistaken for a real note
        /// code.
        /// </summary>
        public const int InvalidMcuCode = int.MaxValue;

        private readonly Dictionary<DawControlMessage, DawMessageCodeInfo> midiNoteOnMessages;

        protected McuMidiCodeDictionary( Dictionary<DawControlMessage, DawMessageCodeInfo> messageToMidiNoteOn )
        {
            PriroraAssert.Assert( messageToMidiNoteOn != null );
            midiNoteOnMessages = messageToMidiNoteOn;
        }

        public DawMessageCodeInfo McuMidiNoteOnCode( DawControlMessage message ) => midiNoteOnMessages.TryGetValue( message, out var codeInfo ) ? codeInfo : null;
    }
}
