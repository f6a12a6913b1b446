/*
 * Translates between HUI MIDI controller numbers and the program's DawControlMessage values, using
 * two static lookup tables built once, when the class is first used. Incoming fader and knob
 * controller numbers go through controllerMessages and come back as a message plus a channel
 * index. A message goes through messageCodes and comes back as a numeric HUI code plus a tally
 * hint. The tables are independent: neither is built from the other, and messageCodes cannot be
 * inverted because several messages share a code. Unknown input gives null from the controller
 * lookup, and InvalidHuiCode with a null tally from the message lookup.
 */
using System.Collections.Generic;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// Static holder for the tables and lookups. ControllerCodeFromMessage is an extension method,
    /// so callers can write message.ControllerCodeFromMessage(out tally). Both tables are static
    /// readonly and only read after construction, so every caller sees the same shared data. If a
    /// key were ever repeated in either initializer, the Add during type initialization would
    /// throw, and the class would then be unusable.
    /// </summary>
    public static class DawControlMessageHuiEx
    {
        /// <summary>
        /// Integer MIDI controller code that does not correspond to any valid HUI DAW control
        /// </summary>
        public const int InvalidHuiCode = int.MaxValue;
        /// <summary>
        /// index by controller number, value gives the message type
        /// (PluginVPot 1..4 and scroll, ChVPot 0..7, FaderMsb, FaderLsb), and the index
        /// (channel number, or 0 for plugin knobs)
        /// </summary>
        private static readonly Dictionary<int, ControlMessageAndIndex> controllerMessages = new Dictionary<int, ControlMessageAndIndex>
        {
            { 0*16+0, new ControlMessageAndIndex(DawControlMessage.FaderMsb, 0) },// HUI:00
            { 0*16+1, new ControlMessageAndIndex(DawControlMessage.FaderMsb, 1) },// HUI:01
            { 0*16+2, new ControlMessageAndIndex(DawControlMessage.FaderMsb, 2) },// HUI:02
            { 0*16+3, new ControlMessageAndIndex(DawControlMessage.FaderMsb, 3) },// HUI:03
            { 0*16+4, new ControlMessageAndIndex(DawControlMessage.FaderMsb, 4) },// HUI:04
            { 0*16+5, new ControlMessageAndIndex(DawControlMessage.FaderMsb, 5) },// HUI:05
            { 0*16+6, new ControlMessageAndIndex(DawControlMessage.FaderMsb, 6) },// HUI:06
            { 0*16+7, new ControlMessageAndIndex(DawControlMessage.FaderMsb, 7) },// HUI:07
            { 2*16+0, new ControlMessageAndIndex(DawControlMessage.FaderLsb, 0) },// HUI:20
            { 2*16+1, new ControlMessageAndIndex(DawControlMessage.FaderLsb, 1) },// HUI:21
            { 2*16+2, new ControlMessageAndIndex(DawControlMessage.FaderLsb, 2) },// HUI:22
            { 2*16+3, new ControlMessageAndIndex(DawControlMessage.FaderLsb, 3) },// HUI:23
            { 2*16+4, new ControlMessageAndIndex(DawControlMessage.FaderLsb, 4) },// HUI:24
            { 2*16+5, new ControlMessageAndIndex(DawControlMessage.FaderLsb, 5) },// HUI:25
            { 2*16+6, new ControlMessageAndIndex(DawControlMessage.FaderLsb, 6) },// HUI:26
            { 2*16+7, new ControlMessageAndIndex(DawControlMessage.FaderLsb, 7) },// HUI:27
            { 1*16+0, new ControlMessageAndIndex(DawControlMessage.ChVPot, 0) },// HUI:10
            { 1*16+1, new ControlMessageAndIndex(DawControlMessage.ChVPot, 1) },// HUI:11
            { 1*16+2, new ControlMessageAndIndex(DawControlMessage.ChVPot, 2) },// HUI:12
            { 1*16+3, new ControlMessageAndIndex(DawControlMessage.ChVPot, 3) },// HUI:13
            { 1*16+4, new ControlMessageAndIndex(DawControlMessage.ChVPot, 4) },// HUI:14
            { 1*16+5, new ControlMessageAndIndex(DawControlMessage.ChVPot, 5) },// HUI:15
            { 1*16+6, new ControlMessageAndIndex(DawControlMessage.ChVPot, 6) },// HUI:16
            { 1*16+7, new ControlMessageAndIndex(DawControlMessage.ChVPot, 7) },// HUI:17
            { 1*16+8, new ControlMessageAndIndex(DawControlMessage.PluginVPot1, 0) },// HUI:18
            { 1*16+9, new ControlMessageAndIndex(DawControlMessage.PluginVPot2, 0) },// HUI:19
            { 1*16+10, new ControlMessageAndIndex(DawControlMessage.PluginVPot3, 0) },// HUI:1A
            { 1*16+11, new ControlMessageAndIndex(DawControlMessage.PluginVPot4, 0) },// HUI:1B
            { 1*16+12, new ControlMessageAndIndex(DawControlMessage.PluginScrollVPot, 0) },// HUI:1C
        };
        /// <summary>
        /// Maps each DawControlMessage to its HUI code and a tally hint. Per-channel messages use
        /// small codes (0x00 to 0x07, and 0x40 for ChVPot), while the other entries are written in
        /// decimal with their hex form beside them. Codes repeat across entries: KpMinus and
        /// TcNudgeLeft both use 5379, KpPlus and TcNudgeRight both use 5121, CsBypass and
        /// PluginBypass both use 7174, and FaderMsb and Touched both use 0. A code therefore cannot
        /// be turned back into a unique message from this table. The PluginUnknown entries omit the
        /// tally argument, so they take the constructor default of null.
        /// </summary>
        private static readonly Dictionary<DawControlMessage, DawMessageCodeInfo> messageCodes = new Dictionary<DawControlMessage,DawMessageCodeInfo>()
        {
            // FADER:
            { DawControlMessage.FaderMsb,           new DawMessageCodeInfo(0x00, true)},// value controller with MSB only as its LSB code is above MSB
            { DawControlMessage.FaderLsb,           new DawMessageCodeInfo(0x20, true)},// 0x20 = first channel (of 8) Fader LSB

            { DawControlMessage.Solo,               new DawMessageCodeInfo(0x03/* Solo */, true)},
            { DawControlMessage.Cut,                new DawMessageCodeInfo(0x02/* Cut */, true)},
            { DawControlMessage.RecReady,           new DawMessageCodeInfo(0x07/* Rec Rdy */, true)},
            { DawControlMessage.Insert,             new DawMessageCodeInfo(0x06/* Insert */, true)},
            {DawControlMessage.ChVSel,              new DawMessageCodeInfo(0x05/* ChVSel */, true)},
            { DawControlMessage.ChVPot,             new DawMessageCodeInfo(0x40/* ChVPot */, true)},
            { DawControlMessage.AutoSw,             new DawMessageCodeInfo(0x04/* Auto */, false)},
            { DawControlMessage.Select,             new DawMessageCodeInfo(0x01/* Sel */, true)},
            { DawControlMessage.Touched,            new DawMessageCodeInfo(0x00/* Touch */, null)},
            { DawControlMessage.TcRw,               new DawMessageCodeInfo(3585 /* 0xE01 */, true)},
            { DawControlMessage.TcFw,               new DawMessageCodeInfo(3586 /* 0xE02 */, true)},
            { DawControlMessage.TcStop,             new DawMessageCodeInfo(3587 /* 0xE03 */, true)},
            { DawControlMessage.TcPlay,             new DawMessageCodeInfo(3588 /* 0xE04 */, true)},
            { DawControlMessage.TcRec,              new DawMessageCodeInfo(3589 /* 0xE05 */, true)},
            { DawControlMessage.FootPlay,           new DawMessageCodeInfo(7424 /* 0x1D00 */, false)},
            { DawControlMessage.FootRec,            new DawMessageCodeInfo(7425 /* 0x1D01 */, false)},
            { DawControlMessage.JogWheel,           new DawMessageCodeInfo(0x0D/* JogWheel */, null)},
            { DawControlMessage.TcScrub,            new DawMessageCodeInfo(3333 /* 0xD05 */, true)},
            { DawControlMessage.TcShuttle,          new DawMessageCodeInfo(3334 /* 0xD06 */, true)},
            { DawControlMessage.TcAud,              new DawMessageCodeInfo(4096 /* 0x1000 */, true)},
            { DawControlMessage.TcPre,              new DawMessageCodeInfo(4097 /* 0x1001 */, true)},
            { DawControlMessage.TcIn,               new DawMessageCodeInfo(4098 /* 0x1002 */, true)},
            { DawControlMessage.TcOut,              new DawMessageCodeInfo(4099 /* 0x1003 */, true)},
            { DawControlMessage.TcPost,             new DawMessageCodeInfo(4100 /* 0x1004 */, true)},
            { DawControlMessage.TcRtz,              new DawMessageCodeInfo(3840 /* 0xF00 */, true)},
            { DawControlMessage.TcEnd,              new DawMessageCodeInfo(3841 /* 0xF01 */, true)},
            { DawControlMessage.TcLoop,             new DawMessageCodeInfo(3843 /* 0xF03 */, true)},
            { DawControlMessage.TcPunch,            new DawMessageCodeInfo(3844 /* 0xF04 */, true)},
            { DawControlMessage.TcOnLine,           new DawMessageCodeInfo(3842 /* 0xF02 */, true)},
            { DawControlMessage.WsEdit,             new DawMessageCodeInfo(2305 /* 0x901 */, true)},
            { DawControlMessage.WsMix,              new DawMessageCodeInfo(2304 /* 0x900 */, true)},
            { DawControlMessage.WsMem,              new DawMessageCodeInfo(2307 /* 0x903 */, true)},
            { DawControlMessage.WsTrans,            new DawMessageCodeInfo(2306 /* 0x902 */, true)},
            { DawControlMessage.WsStatus,           new DawMessageCodeInfo(2308 /* 0x904 */, true)},
            { DawControlMessage.WsAlt,              new DawMessageCodeInfo(2309 /* 0x905 */, true)},
            { DawControlMessage.CursorMode,         new DawMessageCodeInfo(3330 /* 0xD02 */, true)},
            { DawControlMessage.CursorUp,           new DawMessageCodeInfo(3332 /* 0xD04 */, true)},
            { DawControlMessage.CursorDown,         new DawMessageCodeInfo(3328 /* 0xD00 */, true)},
            { DawControlMessage.CursorLeft,         new DawMessageCodeInfo(3329 /* 0xD01 */, true)},
            { DawControlMessage.CursorRight,        new DawMessageCodeInfo(3331 /* 0xD03 */, true)},
            { DawControlMessage.KpEnter,            new DawMessageCodeInfo(5120 /* 0x1400 */, false)},
            { DawControlMessage.KpClr,              new DawMessageCodeInfo(5380 /* 0x1504 */, false)},
            { DawControlMessage.KpEquals,           new DawMessageCodeInfo(5381 /* 0x1505 */, false)},
            { DawControlMessage.KpSlash,            new DawMessageCodeInfo(5382 /* 0x1506 */, false)},
            { DawControlMessage.KpAsterisk,         new DawMessageCodeInfo(5383 /* 0x1507 */, false)},
            { DawControlMessage.KpMinus,            new DawMessageCodeInfo(5379 /* 0x1503 */, false)},
            { DawControlMessage.TcNudgeLeft,        new DawMessageCodeInfo(5379 /* 0x1503 */, false)},
            { DawControlMessage.KpPlus,             new DawMessageCodeInfo(5121 /* 0x1401 */, false)},
            { DawControlMessage.TcNudgeRight,       new DawMessageCodeInfo(5121 /* 0x1401 */, false)},
            { DawControlMessage.KpPoint,            new DawMessageCodeInfo(4869 /* 0x1305 */, false)},
            { DawControlMessage.Kp0,                new DawMessageCodeInfo(4864 /* 0x1300 */, false)},
            { DawControlMessage.Kp1,                new DawMessageCodeInfo(4865 /* 0x1301 */, false)},
            { DawControlMessage.Kp2,                new DawMessageCodeInfo(4867 /* 0x1303 */, false)},
            { DawControlMessage.Kp3,                new DawMessageCodeInfo(4870 /* 0x1306 */, false)},
            { DawControlMessage.Kp4,                new DawMessageCodeInfo(4866 /* 0x1302 */, false)},
            { DawControlMessage.Kp5,                new DawMessageCodeInfo(4868 /* 0x1304 */, false)},
            { DawControlMessage.Kp6,                new DawMessageCodeInfo(4871 /* 0x1307 */, false)},
            { DawControlMessage.Kp7,                new DawMessageCodeInfo(5376 /* 0x1500 */, false)},
            { DawControlMessage.Kp8,                new DawMessageCodeInfo(5377 /* 0x1501 */, false)},
            { DawControlMessage.Kp9,                new DawMessageCodeInfo(5378 /* 0x1502 */, false)},
            { DawControlMessage.CsAssign,           new DawMessageCodeInfo(3072 /* 0xC00 */, true)},
            { DawControlMessage.CsDefault,          new DawMessageCodeInfo(3073 /* 0xC01 */, true)},
            { DawControlMessage.CsSuspend,          new DawMessageCodeInfo(3074 /* 0xC02 */, true)},
            { DawControlMessage.CsFlip,             new DawMessageCodeInfo(3075 /* 0xC03 */, true)},
            { DawControlMessage.CsMute,             new DawMessageCodeInfo(3076 /* 0xC04 */, true)},
            { DawControlMessage.CsRdyAll,           new DawMessageCodeInfo(3078 /* 0xC06 */, true)},
            { DawControlMessage.CsBypass,           new DawMessageCodeInfo(7174 /* 0x1C06 */, true)},
            { DawControlMessage.CsOutput,           new DawMessageCodeInfo(2816 /* 0xB00 */, true)},
            { DawControlMessage.CsInput,            new DawMessageCodeInfo(2817 /* 0xB01 */, true)},
            { DawControlMessage.CsPan,              new DawMessageCodeInfo(2818 /* 0xB02 */, true)},
            { DawControlMessage.BanksChanRight,     new DawMessageCodeInfo(2562 /* 0xA02 */, true)},
            { DawControlMessage.BanksChanLeft,      new DawMessageCodeInfo(2560 /* 0xA00 */, true)},
            { DawControlMessage.BanksBankRight,     new DawMessageCodeInfo(2563 /* 0xA03 */, true)},
            { DawControlMessage.BanksBankLeft,      new DawMessageCodeInfo(2561 /* 0xA01 */, true)},
            { DawControlMessage.CsSendA,            new DawMessageCodeInfo(2823 /* 0xB07 */, true)},
            { DawControlMessage.CsSendB,            new DawMessageCodeInfo(2822 /* 0xB06 */, true)},
            { DawControlMessage.CsSendC,            new DawMessageCodeInfo(2821 /* 0xB05 */, true)},
            { DawControlMessage.CsSendD,            new DawMessageCodeInfo(2820 /* 0xB04 */, true)},
            { DawControlMessage.CsSendE,            new DawMessageCodeInfo(2819 /* 0xB03 */, true)},
            { DawControlMessage.AmTrim,             new DawMessageCodeInfo(6144 /* 0x1800 */, true)},
            { DawControlMessage.AmLatch,            new DawMessageCodeInfo(6145 /* 0x1801 */, true)},
            { DawControlMessage.AmRead,             new DawMessageCodeInfo(6146 /* 0x1802 */, true)},
            { DawControlMessage.AmOff,              new DawMessageCodeInfo(6147 /* 0x1803 */, true)},
            { DawControlMessage.AmWrite,            new DawMessageCodeInfo(6148 /* 0x1804 */, true)},
            { DawControlMessage.AmTouch,            new DawMessageCodeInfo(6149 /* 0x1805 */, true)},
            { DawControlMessage.StPhase,            new DawMessageCodeInfo(6400 /* 0x1900 */, true)},
            { DawControlMessage.StMonitor,          new DawMessageCodeInfo(6401 /* 0x1901 */, true)},
            { DawControlMessage.StAuto,             new DawMessageCodeInfo(6402 /* 0x1902 */, true)},
            { DawControlMessage.StSuspend,          new DawMessageCodeInfo(6403 /* 0x1903 */, true)},
            { DawControlMessage.StCreate,           new DawMessageCodeInfo(6404 /* 0x1904 */, true)},
            { DawControlMessage.StGroup,            new DawMessageCodeInfo(6405 /* 0x1905 */, true)},
            { DawControlMessage.EdCapture,          new DawMessageCodeInfo(6658 /* 0x1A02*/, true)},
            { DawControlMessage.EdCut,              new DawMessageCodeInfo(6657 /* 0x1A01*/, true)},
            { DawControlMessage.EdPaste,            new DawMessageCodeInfo(6656 /* 0x1A00*/, true)},
            { DawControlMessage.EdSeparate,         new DawMessageCodeInfo(6661 /* 0x1A05*/, true)},
            { DawControlMessage.EdCopy,             new DawMessageCodeInfo(6660 /* 0x1A04*/, true)},
            { DawControlMessage.EdDelete,           new DawMessageCodeInfo(6659 /* 0x1A03*/, true)},
            { DawControlMessage.EdUndo,             new DawMessageCodeInfo(2051 /* 0x803 */, true)},
            { DawControlMessage.EdMode,             new DawMessageCodeInfo(2050 /* 0x802 */, true)},
            { DawControlMessage.EdShift,            new DawMessageCodeInfo(2049 /* 0x801 */, true)},
            { DawControlMessage.EdCtrl,             new DawMessageCodeInfo(2048 /* 0x800 */, true)},
            { DawControlMessage.EdSave,             new DawMessageCodeInfo(2055 /* 0x807 */, true)},
            { DawControlMessage.EdTool,             new DawMessageCodeInfo(2054 /* 0x806 */, true)},
            { DawControlMessage.EdOption,           new DawMessageCodeInfo(2053 /* 0x805 */, true)},
            { DawControlMessage.EdAlt,              new DawMessageCodeInfo(2052 /* 0x804 */, true)},
            { DawControlMessage.PluginInsertParam,  new DawMessageCodeInfo(7168 /* 0x1C00 */, true)},
            { DawControlMessage.PluginAssign,       new DawMessageCodeInfo(7169 /* 0x1C01 */, true)},
            { DawControlMessage.PluginSel1,         new DawMessageCodeInfo(7170 /* 0x1C02 */, true)},
            { DawControlMessage.PluginSel2,         new DawMessageCodeInfo(7171 /* 0x1C03 */, true)},
            { DawControlMessage.PluginSel3,         new DawMessageCodeInfo(7172 /* 0x1C04 */, true)},
            { DawControlMessage.PluginSel4,         new DawMessageCodeInfo(7173 /* 0x1C05 */, true)},
            { DawControlMessage.PluginBypass,       new DawMessageCodeInfo(7174 /* 0x1C06 */, true)},
            { DawControlMessage.PluginCompare,      new DawMessageCodeInfo(7175 /* 0x1C07 */, true)},
            { DawControlMessage.PluginUnknown1,     new DawMessageCodeInfo(7176 /* 0x1C08 */)},
            { DawControlMessage.PluginUnknown2,     new DawMessageCodeInfo(7177 /* 0x1C09 */)},
            { DawControlMessage.PluginUnknown3,     new DawMessageCodeInfo(7178 /* 0x1C0A */)},
            { DawControlMessage.PluginUnknown4,     new DawMessageCodeInfo(7179 /* 0x1C0B */)},
            { DawControlMessage.F1,                 new DawMessageCodeInfo(6912 /* 0x1B00 */, true)},
            { DawControlMessage.F2,                 new DawMessageCodeInfo(6913 /* 0x1B01 */, true)},
            { DawControlMessage.F3,                 new DawMessageCodeInfo(6914 /* 0x1B02 */, true)},
            { DawControlMessage.F4,                 new DawMessageCodeInfo(6915 /* 0x1B03 */, true)},
            { DawControlMessage.F5,                 new DawMessageCodeInfo(6916 /* 0x1B04 */, true)},
            { DawControlMessage.F6,                 new DawMessageCodeInfo(6917 /* 0x1B05 */, true)},
            { DawControlMessage.F7,                 new DawMessageCodeInfo(6918 /* 0x1B06 */, true)},
            { DawControlMessage.F8,                 new DawMessageCodeInfo(6919 /* 0x1B07 */, true)},
            { DawControlMessage.AePlugin,           new DawMessageCodeInfo(5888 /* 0x1700 */, true)},
            { DawControlMessage.AePan,              new DawMessageCodeInfo(5889 /* 0x1701 */, true)},
            { DawControlMessage.AeFader,            new DawMessageCodeInfo(5890 /* 0x1702 */, true)},
            { DawControlMessage.AeSendMute,         new DawMessageCodeInfo(5891 /* 0x1703 */, true)},
            { DawControlMessage.AeSend,             new DawMessageCodeInfo(5892 /* 0x1704 */, true)},
            { DawControlMessage.AeMute,             new DawMessageCodeInfo(5893 /* 0x1705 */, true)},
            { DawControlMessage.PluginVPot1,        new DawMessageCodeInfo(0x48, true)},
            { DawControlMessage.PluginVPot2,        new DawMessageCodeInfo(0x49, true)},
            { DawControlMessage.PluginVPot3,        new DawMessageCodeInfo(0x4A, true)},
            { DawControlMessage.PluginVPot4,        new DawMessageCodeInfo(0x4B, true)},
            { DawControlMessage.PluginScrollVPot,   new DawMessageCodeInfo(0x4C, null)}
        };

        /// <summary>
        /// Get the message for the given fader or potentiometer controller number.
        /// </summary>
        /// <param name="controller"></param>
        /// <returns>the message and index, or null if the controller is not a fader or knob</returns>
        public static ControlMessageAndIndex GetFaderOrKnobMessageFromController(int controller)
        {
            // The valid keys are built as row*16+column and cover 0..7 (fader MSB), 16..28
            // (channel and plugin knobs) and 32..39 (fader LSB). For example, 1*16+10 = 26 finds
            // PluginVPot3 with index 0. Any other number, such as 8 or 29, is not a key and falls
            // through to the null return.
            if (controllerMessages.ContainsKey(controller))
            {
                // Returns the object stored in the table, so every call for the same controller
                // number gets back the same instance, never a new one.
                return controllerMessages[controller];
            }
            // Null is the only signal that the number is not a fader or knob controller, so
            // callers must check for it before reading the message or the index.
            return null;
        }
        /// <summary>
        /// Get the HUI MIDI code for the given DAW message
        /// </summary>
        /// <param name="message"></param>
        /// <param name="tallyExpected">HUI advice on whether to expect a value tally from the controlled application - 
        /// false not to expect one (e.g. menu controls), true always to expect one (e.g. no controls event controls), or 
        /// null for switch press (given another complication is that Protools will pulse a button with a light to show
        /// how it is triggered)</param>
        /// <returns>requested value, or InvalidHuiCode if not known</returns>
        public static int ControllerCodeFromMessage(this DawControlMessage message, out bool? tallyExpected)
        {
            // Receives the table entry when the message is found; it stays unassigned when the
            // lookup fails, which is why the else branch sets both results itself.
            DawMessageCodeInfo info;
            // Holds the result so that both branches can meet at a single return, after each
            // branch has also assigned the out parameter as the compiler requires.
            int answer;
            // TryGetValue finds the entry and tells whether it exists in a single hash lookup, so
            // an unlisted enum value drops into the else branch instead of throwing
            // KeyNotFoundException.
            if (messageCodes.TryGetValue(message, out info))
            {
                // For example, DawControlMessage.TcPlay gives 3588 and ChVPot gives 0x40 (64). The
                // caller receives the raw table value, with no per-channel offset added here.
                answer = info.MessageCode;
                // Copies the nullable hint exactly as stored. It is false for entries such as the
                // keypad keys, true for most buttons, and null for Touched, JogWheel,
                // PluginScrollVPot and the PluginUnknown entries.
                tallyExpected = info.TallyExpected;
            }
            else
            {
                // InvalidHuiCode is int.MaxValue, a value well outside the range of every code in
                // the table, so a comparison with it tells a failed lookup apart from any real
                // code.
                answer = InvalidHuiCode;
                // Null here means "not found", but null is also a real stored value for some
                // messages. Callers must therefore test the returned code against InvalidHuiCode
                // first, and only then read the tally hint.
                tallyExpected = null;
            }
            // Returns either the table's code or InvalidHuiCode. By this point tallyExpected has
            // been assigned on both paths, so the out parameter is never left undefined.
            return answer;
        }
    }
}
