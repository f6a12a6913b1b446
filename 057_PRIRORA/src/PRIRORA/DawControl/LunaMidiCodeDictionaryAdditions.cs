using System.Collections.Generic;

namespace PRIRORA.DawControl
{
    // ReSharper disable once IdentifierTypo
    public class LunaMidiCodeDictionaryAdditions : McuMidiCodeDictionary
    {
        /// <summary>
        /// Luna moves the codes of AssignSend, AssignEQ, F1 and F2 to its own functions, so those
        /// messages map to InvalidMcuCode to keep one note from standing for two buttons.
        /// </summary>
        private static readonly Dictionary<DawControlMessage, DawMessageCodeInfo> midiNoteOnMessages = new Dictionary<DawControlMessage, DawMessageCodeInfo>
        {
            { DawControlMessage.AssignSend, new DawMessageCodeInfo( InvalidMcuCode ) }, // Using C#2 instead of 41
            { DawControlMessage.AssignEQ, new DawMessageCodeInfo( InvalidMcuCode ) }, // Using F5(G) instead of 44
            { DawControlMessage.F1, new DawMessageCodeInfo( InvalidMcuCode ) }, // Using G8 instead of 54
            { DawControlMessage.F2, new DawMessageCodeInfo( InvalidMcuCode ) }, // Using G#8 instead of 55
            { DawControlMessage.MixerTimeline, new DawMessageCodeInfo( 54, false ) }, // DAW : "Change Main Window"
            { DawControlMessage.SpillMain, new DawMessageCodeInfo( 55, true ) }, // DAW : "Pin Mixer Window"
            { DawControlMessage.ShowCues, new DawMessageCodeInfo( 44, true ) }, // DAW : "Mixer Window"
            { DawControlMessage.ShowSends, new DawMessageCodeInfo( 41, true ) }, // DAW : "MIDI Window"
            { DawControlMessage.TcSolo, new DawMessageCodeInfo( 90, true ) }, // DAW : "Monitor Selector"
            { DawControlMessage.AmTrim, new DawMessageCodeInfo( 76, true ) },
            { DawControlMessage.Group, new DawMessageCodeInfo( 79, true ) }
        };

        public LunaMidiCodeDictionaryAdditions()
            : base( midiNoteOnMessages )
        {
        }
    }
}
