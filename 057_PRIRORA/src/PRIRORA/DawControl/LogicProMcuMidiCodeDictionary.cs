using System.Collections.Generic;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// Note-on codes for Logic Pro. For per-track ranges, only the code of the first track is
    /// stored.
    /// </summary>
    public class LogicProMcuMidiCodeDictionary : McuMidiCodeDictionary
    {
        private static readonly Dictionary<DawControlMessage, int> noteOnCodes = new Dictionary<DawControlMessage, int>()
        {
            //Track buttons
            //0-7: Record ready for tracks 1-8 (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.RecReady,  0},
            //8-15: Solo for tracks 1-8 (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.Solo,  8},
            //16-23: Mute for tracks 1-8(velocity values: 0 = Off, 127 = On)
            { DawControlMessage.Cut,  16},
            //24-31: Select for channel strips 1-8 (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.Select,  24},
            //32: Vpot Select (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.ChVSel,  32},
            //40: Assignment->Track (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.AssignTrack,  40},
            //41: Assignment->Send (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.AssignSend,  41},
            //42: Assignment->Pan (Surround) (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.AssignPanSur,  42},
            //43: Assignment->Plugin (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.AssignPlugin,  43},
            //44: Assignment->Eq (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.AssignEQ,  44},
            //45: Assignment->Instrument (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.AssignInst,  45},
            //46: Bank Left (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.BanksBankLeft,  46},
            //47: Bank Right (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.BanksBankRight,  47},
            //48: Channel Left (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.BanksChanLeft,  48},
            //49: Channel Right (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.BanksChanRight,  49},
            //50: Flip (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.CsFlip,  50},
            //51: Global View (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.GlobalView,  51},
            //52: Name/Value Mode (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.NameVal,  52},
            //53: SMPTE/Beats (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.SmpteBeats,  53},
            //54-61: F1-F8 (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.F1,  54},
            { DawControlMessage.F2,  55},
            { DawControlMessage.F3,  56},
            { DawControlMessage.F4,  57},
            { DawControlMessage.F5,  58},
            { DawControlMessage.F6,  59},
            { DawControlMessage.F7,  60},
            { DawControlMessage.F8,  61},
            //62: Midi Tracks (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.ViewMidiTracks,  62},
            //63: Inputs (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.ViewInputs,  63},
            //64: Audio Tracks (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.ViewAudioTracks,  64},
            //65: Audio Instruments (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.ViewAudioInst,  65},
            //66: Aux (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.ViewAux,  66},
            //67: Busses (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.ViewBusses,  67},
            //68: Outputs (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.ViewOutputs,  68},
            //69: User (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.ViewUser,  69},
            //70: Shift (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.EdShift,  70},
            //71: Option (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.EdOption,  71},
            //72: Control (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.EdCtrl,  72},
            //73: Alt (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.EdAlt,  73},
            //74: Automation Read/Off (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.AmRead,  74},
            //75: Automation Write (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.AmWrite,  75},
            //76: Automation Trim (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.AmTrim,  76},
            //77: Automation Touch (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.AmTouch,  77},
            //78: Automation Latch (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.AmLatch,  78},
            //79: Group (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.Group,  79},
            //80: Save (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.EdSave,  80},
            //81: Undo (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.EdUndo,  81},
            //82: Cancel	(velocity values: 0 = Off, 127 = On)
            { DawControlMessage.Cancel,  82},
            //83: Enter	(velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.Enter,  83},
            //84: Marker (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.Marker,  84},
            //85: Nudge (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.Nudge,  85},
            //86: Cycle (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.TcCycle,  86},
            //87: Drop (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.TcDrop,  87},
            //88: Replace (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.TcReplace,  88},
            //89: Click (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.TcClick,  89},
            //90: Solo (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.TcSolo,  90},
            //91: Rewind (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.TcRw,  91},
            //92: Fast Forward (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.TcFw,  92},
            //93: Stop (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.TcStop,  93},
            //94: Play (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.TcPlay,  94},
            //95: Record (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.TcRec,  95},
            //96: Up (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.CursorUp,  96},
            //97: Down (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.CursorDown,  97},
            //98: Left (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.CursorLeft,  98},
            //99: Right (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.CursorRight,  99},
            //100: Zoom (velocity values: 0 = Off, 127 = On)**
            { DawControlMessage.CursorMode,  100},
            //101: Scrub (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.TcScrub,  101},
            //102: Footswitch 1 (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.FootPlay,  102},
            //103: Footswitch 2 (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.FootRec,  103},
            //104-111: Touch: fader 1-8 (velocity values: 0 = Off, 127 = Touched)
            { DawControlMessage.Touched,  104},
            //112: Touch: fader 9 (velocity values: 0 = Off, 127 = Touched)*
            { DawControlMessage.MasterFaderTouched,  112},
            //113: Status: Last Update = Timecode Display (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.SiTimecode,  113},
            //114: Status: Last Update = Bar/Beat Display (velocity values: 0 = Off, 127 = On)
            { DawControlMessage.SiBarBeats,  114},
            //115: Rude Solo (velocity values: 0 = Off, 127= On)
            { DawControlMessage.SiRudeSolo,  115},
            //118: Control room monitor Click (surround or stereo)
            { DawControlMessage.RelayClick,  118},
            //120: Unknown button 1* KeyMapping (I think it can be set)
            { DawControlMessage.McuUnknown1,  120}
        };

        /// <summary>
        /// Messages not in the table return the base class's InvalidMcuCode rather than throwing.
        /// </summary>
        public override int McuMidiNoteOnCode(DawControlMessage message)
        {
            if (!noteOnCodes.ContainsKey(message))
            {
                return base.InvalidMcuCode;
            }
            return noteOnCodes[message];
        }
    }
}
