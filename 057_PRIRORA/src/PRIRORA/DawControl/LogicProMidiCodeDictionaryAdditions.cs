/*
 * Supplies the Logic Pro note-on entries that the shared table lacks: notes 62 to 69 for the View
 * messages, plus 76, 79, 85, 87, 88 and 90. Lookups of any other message through this class return
 * null.
 */
using System.Collections.Generic;

namespace PRIRORA.DawControl
{
    public class LogicProMidiCodeDictionaryAdditions : McuMidiCodeDictionary
    {
        /// <summary>
        /// None of these note numbers appears in LogicProMcuSharedMidiCodeDictionary. AmTrim, Group
        /// and TcSolo have the same numbers and flags in the Luna table.
        /// </summary>
        private static readonly Dictionary<DawControlMessage, DawMessageCodeInfo> midiNoteOnMessages = new Dictionary<DawControlMessage, DawMessageCodeInfo>
        {
            { DawControlMessage.ViewMidiTracks, new DawMessageCodeInfo( 62, false ) },
            { DawControlMessage.ViewInputs, new DawMessageCodeInfo( 63, false ) },
            { DawControlMessage.ViewAudioTracks, new DawMessageCodeInfo( 64, false ) },
            { DawControlMessage.ViewAudioInst, new DawMessageCodeInfo( 65, false ) },
            { DawControlMessage.ViewAux, new DawMessageCodeInfo( 66, false ) },
            { DawControlMessage.ViewBusses, new DawMessageCodeInfo( 67, false ) },
            { DawControlMessage.ViewOutputs, new DawMessageCodeInfo( 68, false ) },
            { DawControlMessage.ViewUser, new DawMessageCodeInfo( 69, false ) },
            { DawControlMessage.AmTrim, new DawMessageCodeInfo( 76, true ) },
            { DawControlMessage.Group, new DawMessageCodeInfo( 79, true ) },
            { DawControlMessage.Nudge, new DawMessageCodeInfo( 85, true ) },
            { DawControlMessage.TcDrop, new DawMessageCodeInfo( 87, true ) },
            { DawControlMessage.TcReplace, new DawMessageCodeInfo( 88, true ) },
            { DawControlMessage.TcSolo, new DawMessageCodeInfo( 90, true ) }
        };

        public LogicProMidiCodeDictionaryAdditions()
            : base( midiNoteOnMessages )
        {
        }
    }
}
