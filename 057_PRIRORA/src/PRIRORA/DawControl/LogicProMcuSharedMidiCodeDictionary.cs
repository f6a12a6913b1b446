/*
 * Holds the note-on table shared by Logic Pro MCU setups and hands it to McuMidiCodeDictionary for
 * lookup. Each entry pairs a DawControlMessage with a DawMessageCodeInfo built from a note number
 * and, for most entries, a flag.
 */
using System.Collections.Generic;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// Together with LogicProMidiCodeDictionaryAdditions, this table covers notes 40 to 104 with no
    /// number used twice. It leaves out 62 to 69, 76, 79, 85, 87, 88 and 90, which are exactly what
    /// the additions table supplies. Notes 0, 8, 16, 24, 32 and 112 to 120 appear only here. The
    /// Luna table reuses 41, 44, 54 and 55 for other messages.
    /// </summary>
    public class LogicProMcuSharedMidiCodeDictionary : McuMidiCodeDictionary
    {
        /// <summary>
        /// Built once per type and shared by every instance, because the base stores this
        /// reference. The initializer calls Add, so a repeated key would throw during type
        /// initialization, while repeated note numbers are not checked; none occur here, since the
        /// numbers rise strictly from 0 to 120. The last seven entries use DawMessageCodeInfo's
        /// one-argument constructor.
        /// </summary>
        private static readonly Dictionary<DawControlMessage, DawMessageCodeInfo> midiNoteOnMessages = new Dictionary<DawControlMessage, DawMessageCodeInfo>
        {
            { DawControlMessage.RecReady, new DawMessageCodeInfo( 0, true ) },
            { DawControlMessage.Solo, new DawMessageCodeInfo( 8, true ) },
            { DawControlMessage.Cut, new DawMessageCodeInfo( 16, true ) },
            { DawControlMessage.Select, new DawMessageCodeInfo( 24, true ) },
            { DawControlMessage.ChVSel, new DawMessageCodeInfo( 32, true ) },
            { DawControlMessage.AssignTrack, new DawMessageCodeInfo( 40, true ) },
            { DawControlMessage.AssignSend, new DawMessageCodeInfo( 41, true ) },
            { DawControlMessage.AssignPanSur, new DawMessageCodeInfo( 42, true ) },
            { DawControlMessage.AssignPlugin, new DawMessageCodeInfo( 43, true ) },
            { DawControlMessage.AssignEQ, new DawMessageCodeInfo( 44, true ) },
            { DawControlMessage.AssignInst, new DawMessageCodeInfo( 45, true ) },
            { DawControlMessage.BanksBankLeft, new DawMessageCodeInfo( 46, false ) },
            { DawControlMessage.BanksBankRight, new DawMessageCodeInfo( 47, false ) },
            { DawControlMessage.BanksChanLeft, new DawMessageCodeInfo( 48, false ) },
            { DawControlMessage.BanksChanRight, new DawMessageCodeInfo( 49, false ) },
            { DawControlMessage.CsFlip, new DawMessageCodeInfo( 50, true ) },
            { DawControlMessage.GlobalView, new DawMessageCodeInfo( 51, true ) },
            { DawControlMessage.NameVal, new DawMessageCodeInfo( 52, false ) },
            { DawControlMessage.SmpteBeats, new DawMessageCodeInfo( 53, false ) },
            { DawControlMessage.F1, new DawMessageCodeInfo( 54, false ) },
            { DawControlMessage.F2, new DawMessageCodeInfo( 55, false ) },
            { DawControlMessage.F3, new DawMessageCodeInfo( 56, false ) },
            { DawControlMessage.F4, new DawMessageCodeInfo( 57, false ) },
            { DawControlMessage.F5, new DawMessageCodeInfo( 58, false ) },
            { DawControlMessage.F6, new DawMessageCodeInfo( 59, false ) },
            { DawControlMessage.F7, new DawMessageCodeInfo( 60, false ) },
            { DawControlMessage.F8, new DawMessageCodeInfo( 61, false ) },
            { DawControlMessage.EdShift, new DawMessageCodeInfo( 70, false ) },
            { DawControlMessage.EdOption, new DawMessageCodeInfo( 71, false ) },
            { DawControlMessage.EdCtrl, new DawMessageCodeInfo( 72, false ) },
            { DawControlMessage.EdAlt, new DawMessageCodeInfo( 73, false ) },
            { DawControlMessage.AmRead, new DawMessageCodeInfo( 74, true ) },
            { DawControlMessage.AmWrite, new DawMessageCodeInfo( 75, true ) },
            { DawControlMessage.AmTouch, new DawMessageCodeInfo( 77, true ) },
            { DawControlMessage.AmLatch, new DawMessageCodeInfo( 78, true ) },
            { DawControlMessage.EdSave, new DawMessageCodeInfo( 80, true ) },
            { DawControlMessage.EdUndo, new DawMessageCodeInfo( 81, true ) },
            { DawControlMessage.Cancel, new DawMessageCodeInfo( 82, false ) },
            { DawControlMessage.Enter, new DawMessageCodeInfo( 83, false ) },
            { DawControlMessage.Marker, new DawMessageCodeInfo( 84, true ) },
            { DawControlMessage.TcCycle, new DawMessageCodeInfo( 86, true ) },
            { DawControlMessage.TcClick, new DawMessageCodeInfo( 89, true ) },
            { DawControlMessage.TcRw, new DawMessageCodeInfo( 91, true ) },
            { DawControlMessage.TcFw, new DawMessageCodeInfo( 92, true ) },
            { DawControlMessage.TcStop, new DawMessageCodeInfo( 93, true ) },
            { DawControlMessage.TcPlay, new DawMessageCodeInfo( 94, true ) },
            { DawControlMessage.TcRec, new DawMessageCodeInfo( 95, true ) },
            { DawControlMessage.CursorUp, new DawMessageCodeInfo( 96, false ) },
            { DawControlMessage.CursorDown, new DawMessageCodeInfo( 97, false ) },
            { DawControlMessage.CursorLeft, new DawMessageCodeInfo( 98, false ) },
            { DawControlMessage.CursorRight, new DawMessageCodeInfo( 99, false ) },
            { DawControlMessage.CursorMode, new DawMessageCodeInfo( 100, true ) },
            { DawControlMessage.TcScrub, new DawMessageCodeInfo( 101, true ) },
            { DawControlMessage.FootPlay, new DawMessageCodeInfo( 102, false ) },
            { DawControlMessage.FootRec, new DawMessageCodeInfo( 103, false ) },
            { DawControlMessage.Touched, new DawMessageCodeInfo( 104 ) },
            { DawControlMessage.MasterFaderTouched, new DawMessageCodeInfo( 112 ) },
            { DawControlMessage.SiTimecode, new DawMessageCodeInfo( 113 ) },
            { DawControlMessage.SiBarBeats, new DawMessageCodeInfo( 114 ) },
            { DawControlMessage.SiRudeSolo, new DawMessageCodeInfo( 115 ) },
            { DawControlMessage.RelayClick, new DawMessageCodeInfo( 118 ) },
            { DawControlMessage.McuUnknown1, new DawMessageCodeInfo( 120 ) }
        };

        /// <summary>
        /// Passes the static table to the base, which asserts it is non-null; any message missing
        /// from the table makes McuMidiNoteOnCode return null.
        /// </summary>
        public LogicProMcuSharedMidiCodeDictionary()
            : base( midiNoteOnMessages )
        {
        }
    }
}
