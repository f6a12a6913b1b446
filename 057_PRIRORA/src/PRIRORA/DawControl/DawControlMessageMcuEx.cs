/*
 * Maps DawControlMessage values to the MIDI note-on codes used by MCU-type controllers, through a
 * static lookup table and one extension method. A message outside the table gets InvalidMcuCode
 * instead of an exception. Callers therefore compare the result against that constant before
 * building a note message.
 */
using System.Collections.Generic;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// Static, so McuMidiNoteOnCode can be called as an extension method, for example
    /// DawControlMessage.TcPlay.McuMidiNoteOnCode().
    /// </summary>
    public static class DawControlMessageMcuEx
    {
        /// <summary>
        /// Invalid message for MCU
        /// </summary>
        public const int InvalidMcuCode = 0x7fFFffFF;

        /// <summary>
        /// Built once when the class is first used and never changed afterwards, so lookups only
        /// read it. Every code lies between 0x00 and 0x78, inside the 7-bit MIDI note range, and
        /// each value appears once, so a code maps back to a single message. The first five
        /// entries, RecReady to ChVSel, are 8 apart, which leaves 0x01–0x07, 0x09–0x0F and so on
        /// unassigned. The other unassigned codes are 0x69–0x6F, 0x74, 0x75 and 0x77. A repeated
        /// key in the initializer would throw when the type initializes.
        /// </summary>
        static readonly Dictionary<DawControlMessage, int> NoteOnCodes =
            new Dictionary<DawControlMessage, int>
            {
                {DawControlMessage.RecReady, 0x00},
                {DawControlMessage.Solo, 0x08},
                {DawControlMessage.Cut, 0x10}, // (i.e. Mute)
                {DawControlMessage.Select, 0x18},
                {DawControlMessage.ChVSel, 0x20},
                {DawControlMessage.AssignTrack, 0x28},
                {DawControlMessage.AssignSend, 0x29},
                {DawControlMessage.AssignPanSur, 0x2A},
                {DawControlMessage.AssignPlugin, 0x2B},
                {DawControlMessage.AssignEQ, 0x2C},
                {DawControlMessage.AssignInst, 0x2D},
                {DawControlMessage.BanksBankLeft, 0x2E},
                {DawControlMessage.BanksBankRight, 0x2F},
                {DawControlMessage.BanksChanLeft, 0x30},
                {DawControlMessage.BanksChanRight, 0x31},
                {DawControlMessage.CsFlip, 0x32},
                {DawControlMessage.GlobalView, 0x33},
                {DawControlMessage.NameVal, 0x34},
                {DawControlMessage.SmpteBeats, 0x35},
                {DawControlMessage.F1, 0x36},
                {DawControlMessage.F2, 0x37},
                {DawControlMessage.F3, 0x38},
                {DawControlMessage.F4, 0x39},
                {DawControlMessage.F5, 0x3A},
                {DawControlMessage.F6, 0x3B},
                {DawControlMessage.F7, 0x3C},
                {DawControlMessage.F8, 0x3D},
                {DawControlMessage.ViewMidiTracks, 0x3E},
                {DawControlMessage.ViewInputs, 0x3F},
                {DawControlMessage.ViewAudioTracks, 0x40},
                {DawControlMessage.ViewAudioInst, 0x41},
                {DawControlMessage.ViewAux, 0x42},
                {DawControlMessage.ViewBusses, 0x43},
                {DawControlMessage.ViewOutputs, 0x44},
                {DawControlMessage.ViewUser, 0x45},
                {DawControlMessage.EdShift, 0x46},
                {DawControlMessage.EdOption, 0x47},
                {DawControlMessage.EdCtrl, 0x48},
                {DawControlMessage.EdAlt, 0x49},
                {DawControlMessage.AmRead, 0x4A},
                {DawControlMessage.AmWrite, 0x4B},
                {DawControlMessage.AmTrim, 0x4C},
                {DawControlMessage.AmTouch, 0x4D},
                {DawControlMessage.AmLatch, 0x4E},
                {DawControlMessage.Group, 0x4F},
                {DawControlMessage.EdSave, 0x50},
                {DawControlMessage.EdUndo, 0x51},
                {DawControlMessage.Cancel, 0x52},
                {DawControlMessage.Enter, 0x53},
                {DawControlMessage.Marker, 0x54},
                {DawControlMessage.Nudge, 0x55},
                {DawControlMessage.TcCycle, 0x56},
                {DawControlMessage.TcDrop, 0x57},
                {DawControlMessage.TcReplace, 0x58},
                {DawControlMessage.TcClick, 0x59},
                {DawControlMessage.TcSolo, 0x5A},
                {DawControlMessage.TcRw, 0x5B},
                {DawControlMessage.TcFw, 0x5C},
                {DawControlMessage.TcStop, 0x5D},
                {DawControlMessage.TcPlay, 0x5E},
                {DawControlMessage.TcRec, 0x5F},
                {DawControlMessage.CursorUp, 0x60},
                {DawControlMessage.CursorDown, 0x61},
                {DawControlMessage.CursorLeft, 0x62},
                {DawControlMessage.CursorRight, 0x63},
                {DawControlMessage.CursorMode, 0x64},
                {DawControlMessage.TcScrub, 0x65},
                {DawControlMessage.FootPlay, 0x66},
                {DawControlMessage.FootRec, 0x67},
                {DawControlMessage.Touched, 0x68},
                {DawControlMessage.MasterFaderTouched, 0x70},
                {DawControlMessage.SiTimecode, 0x71},
                {DawControlMessage.SiBarBeats, 0x72},
                {DawControlMessage.SiRudeSolo, 0x73},
                {DawControlMessage.RelayClick, 0x76},
                {DawControlMessage.McuUnknown1, 0x78}
            };

        /// <summary>
        /// Get MIDI Note (if any) corresponding to specified message for MCU type DAW controllers
        /// </summary>
        /// <param name="message"></param>
        /// <returns>
        /// MIDI Note value corresponding to specified DawControlMessage.
        /// Will return InvalidMcuCode for messages that don't have a MIDI note for MCU control.
        /// </returns>
        public static int McuMidiNoteOnCode(this DawControlMessage message)
        {
            // An absent message falls through to InvalidMcuCode, which is int.MaxValue and so can
            // never equal a note from 0 to 127. For example, DawControlMessage.ActiveSensing is
            // not in the table and returns 0x7FFFFFFF.
            if (!NoteOnCodes.ContainsKey(message))
            {
                return InvalidMcuCode;
            }

            // A present key returns its code: TcPlay gives 0x5E (94) and Cut gives 0x10 (16).
            return NoteOnCodes[message];
        }
    }
}
