/*
 * Builds the fixed set of control-surface switch functions for one assigner instance, all inside
 * the constructor, and records which of them become commands. Each function is built from a
 * FunctionId (a name plus the instance's regularity and regular number), a names array and a
 * DawControlMessage. It is then stored through StoreAssignerFunction and, for most, passed to
 * RegisterCommand. RegisterCommand writes into the option list given to the constructor, but only
 * on the instance whose regular equals the minimum for its regularity. For the transport-style
 * functions it also builds a hidden forwarding function through RegisterKeywordForwarder. Later
 * steps reuse earlier functions: the five sends feed an OR combiner, that combiner plus mute and
 * default feed an AND combiner, and CloseDeployment runs last.
 */
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.CmdInterp;
using PRIRORA.DawControl;
using PRIRORA.DawControl.Assigner.DawAssignerFunctions;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// All setup happens in the constructor; the class keeps one field, and its two private methods
    /// are helpers called only while construction runs. The base constructor receives
    /// AutoSection.Session, a white LED colour and true, ahead of any function being stored.
    /// </summary>
    internal class ControlQueue : FileTable
    {
        /// <summary>
        /// Holds the option list passed to the constructor. Its only use is the JoinCommand call in
        /// RegisterCommand, so any function not passed through RegisterCommand never reaches it.
        /// </summary>
        private readonly BitmapAttribute commandTable;

        /// <summary>
        /// Display-name arrays, one per function. They are static, so every instance shares them,
        /// and editing a string here changes it for all instances. Where an array holds several
        /// strings, as rwNames does with "Rw" and "&lt;&lt; Rw", the whole array goes to the
        /// function's constructor in the order written.
        /// </summary>
        private static readonly string[] panNames = new[] { "Pan" };
        private static readonly string[] sendANames = new[] { "SndA" };
        private static readonly string[] sendBNames = new[] { "SndB" };
        private static readonly string[] sendCNames = new[] { "SndC" };
        private static readonly string[] sendDNames = new[] { "SndD" };
        private static readonly string[] sendENames = new[] { "SndE" };
        private static readonly string[] muteNames = new[] { "Mute" };
        private static readonly string[] autoOffNames = new[] { "Off" };
        private static readonly string[] autoReadNames = new[] { "Read" };
        private static readonly string[] autoWriteNames = new[] { "Write" };
        private static readonly string[] autoLatchNames = new[] { "Latch" };
        private static readonly string[] autoTouchNames = new[] { "Touch" };
        private static readonly string[] autoTrimNames = new[] { "Trim" };
        private static readonly string[] playNames = new[] { "Play" };
        private static readonly string[] stopNames = new[] { "Stop" };
        private static readonly string[] recNames = new[] { "Rec" };
        /// <summary>
        /// One of several arrays with more than one entry; the extra entries travel with the
        /// function exactly like single-entry arrays do.
        /// </summary>
        private static readonly string[] rwNames = new[] { "Rw", "<< Rw" };
        private static readonly string[] fwNames = new[] { "Fw", "Fw >>" };
        private static readonly string[] nudgeUpNames = new[] { ">" };
        private static readonly string[] nudgeDownNames = new[] { "<" };
        private static readonly string[] rtzNames = new[] { "Rtz" };
        private static readonly string[] endNames = new[] { "End" };
        private static readonly string[] loopNames = new[] { "Loop" };
        private static readonly string[] onlineNames = new[] { "OnLn", "On-Line" };
        private static readonly string[] quickPunchNames = new[] { "Punch", "Quick Punch" };
        private static readonly string[] toStartNames = new[] { "To Start" };
        private static readonly string[] toEndNames = new[] { "To End" };
        private static readonly string[] fillNames = new[] { "Fill" };
        private static readonly string[] prevNames = new[] { "Prev" };
        private static readonly string[] nextNames = new[] { "Next" };
        /// <summary>
        /// Three names for one function; none of them is looked up in this class, they only pass
        /// through to the function's constructor.
        /// </summary>
        private static readonly string[] gotoMarker1Names = new[] { "1", "Goto 1", "Goto Marker 1" };
        private static readonly string[] edShiftNames = new[] { "Shift" };
        private static readonly string[] edOptionNames = new[] { "Opt/All" };
        private static readonly string[] edAltNames = new[] { "Alt" };
        private static readonly string[] edControlNames = new[] { "Ctrl" };
        private static readonly string[] edUndoNames = new[] { "Undo" };
        private static readonly string[] edSaveNames = new[] { "Save" };
        private static readonly string[] keypadPlusNames = new[] { "+" };
        private static readonly string[] keypadMinusNames = new[] { "-" };
        private static readonly string[] chanDownNames = new[] { "ChDn", "Ch Down", "Chan Down" };
        private static readonly string[] chanUpNames = new[] { "ChUp", "Ch Up", "Chan Up" };
        private static readonly string[] bankDownNames = new[] { "BkDn", "Bk Down", "Bank Down" };
        private static readonly string[] bankUpNames = new[] { "BkUp", "Bk Up", "Bank Up" };
        private static readonly string[] flipNames = new[] { "Flip" };
        private static readonly string[] autoSuspendNames = new[] { "AutoSuspend" };
        private static readonly string[] defaultNames = new[] { "Default" };
        private static readonly string[] allRecordNames = new[] { "All Record" };
        /// <summary>
        /// The two-entry arrays from here to autoEnableSendMuteNames follow the same pattern as
        /// rwNames, and all of them pass through unchanged.
        /// </summary>
        private static readonly string[] autoStatusNames = new[] { "Auto", "Auto Status" };
        private static readonly string[] groupStatusNames = new[] { "Group", "Group Status" };
        private static readonly string[] groupSuspendNames = new[] { "Suspend", "Group Suspend" };
        private static readonly string[] autoEnablePluginNames = new[] { "AEPl", "AE Plugin" };
        private static readonly string[] autoEnableFaderNames = new[] { "AEVl", "AE Vol" };
        private static readonly string[] autoEnableSendNames = new[] { "AESV", "AE S Vol" };
        private static readonly string[] autoEnablePanNames = new[] { "AEPn", "AE Pan" };
        private static readonly string[] autoEnableMuteNames = new[] { "AEMt", "AE Mute" };
        private static readonly string[] autoEnableSendMuteNames = new[] { "AESM", "AE S Mute" };
        private static readonly string[] f1Names = new[] { "F1" };
        private static readonly string[] f8Names = new[] { "F8" };
        private static readonly string[] transportWindowNames = new[] { "Transport" };
        private static readonly string[] editWindowNames = new[] { "Edit" };
        private static readonly string[] mixWindowNames = new[] { "Mix" };
        /// <summary>
        /// Holds the same string as edAltNames. The two functions that use them stay distinct
        /// through their FunctionId names, EdAlt and AltWindow, not through these labels.
        /// </summary>
        private static readonly string[] altWindowNames = new[] { "Alt" };
        private static readonly string[] memWindowNames = new[] { "Mem-Loc" };
        private static readonly string[] footStopPlayNames = new[] { "Stop/Play", "Foot Stop/Play" };
        private static readonly string[] footRecNames = new[] { "Record", "Foot Record" };
        private static readonly string[] centreScribNames = new[] { "CScb" };
        /// <summary>
        /// Used by the AnySendSelected OR combiner rather than by a switch function.
        /// </summary>
        private static readonly string[] anySendSelectedNames = new[] { "Sn" };
        /// <summary>
        /// Used by the SendMuteMode AND combiner, whose reference is discarded after construction.
        /// </summary>
        private static readonly string[] sendMuteModeNames = new[] { "SnM" };

        public ControlQueue(AssignerRegularity regularity, int regular,
            BitmapAttribute optionList)
            : base(regularity, regular, AutoSection.Session, LedColourType.White, true)
        {
            // Must be assigned before the first RegisterCommand call below, because
            // RegisterCommand reads this field. Moving this line later would leave the field null
            // when RegisterCommand first uses it.
            commandTable = optionList;

            // Each block follows the same three steps: build the function from its FunctionId,
            // names and message; store it, optionally with an LED colour; then register its Id.
            // The trailing booleans vary between blocks, so keep them as they are when copying a
            // block.
            SwitchLedDawAssignerFunction sndPanFunction = new(new FunctionId("Pan", regularity, regular), panNames, DawControlMessage.Control_SendPanMode, true, true);
            StoreAssignerFunction(sndPanFunction, LedColourType.Orange);
            RegisterCommand(sndPanFunction.Id);

            // The variables sndAFunction through sndEFunction must stay in scope to the end of the
            // constructor. Their Ids are gathered into the AnySendSelected OR combiner near the
            // bottom, in the order A to E.
            SwitchLedDawAssignerFunction sndAFunction = new(new FunctionId("SendA", regularity, regular), sendANames, DawControlMessage.Control_SendAMode, true, true);
            StoreAssignerFunction(sndAFunction, LedColourType.Yellow);
            RegisterCommand(sndAFunction.Id);

            SwitchLedDawAssignerFunction sndBFunction = new(new FunctionId("SendB", regularity, regular), sendBNames, DawControlMessage.Control_SendBMode, true, true);
            StoreAssignerFunction(sndBFunction, LedColourType.Yellow);
            RegisterCommand(sndBFunction.Id);

            SwitchLedDawAssignerFunction sndCFunction = new(new FunctionId("SendC", regularity, regular), sendCNames, DawControlMessage.Control_SendCMode, true, true);
            StoreAssignerFunction(sndCFunction, LedColourType.Yellow);
            RegisterCommand(sndCFunction.Id);

            SwitchLedDawAssignerFunction sndDFunction = new(new FunctionId("SendD", regularity, regular), sendDNames, DawControlMessage.Control_SendDMode, true, true);
            StoreAssignerFunction(sndDFunction, LedColourType.Yellow);
            RegisterCommand(sndDFunction.Id);

            SwitchLedDawAssignerFunction sndEFunction = new(new FunctionId("SendE", regularity, regular), sendENames, DawControlMessage.Control_SendEMode, true, true);
            StoreAssignerFunction(sndEFunction, LedColourType.Yellow);
            RegisterCommand(sndEFunction.Id);

            // muteFunction is kept in scope for the SendMuteMode AND combiner, where it is the
            // second input and is paired with true in that combiner's flag array.
            SwitchLedDawAssignerFunction muteFunction = new(new FunctionId("Mute", regularity, regular), muteNames, DawControlMessage.Control_MuteMode, true, true);
            StoreAssignerFunction(muteFunction, LedColourType.Red);
            RegisterCommand(muteFunction.Id);

#pragma warning disable format

            // Passes no trailing booleans and no colour, unlike the send and mute blocks above.
            SwitchLedDawAssignerFunction flipFunction = new(new FunctionId("Flip", regularity, regular), flipNames, DawControlMessage.Control_FlipMode);	//221
            StoreAssignerFunction(flipFunction);
            RegisterCommand(flipFunction.Id);

#pragma warning restore format

            // F1 and F8 are the only function keys built here. Each registers as a command without
            // a keyword forwarder.
            SwitchLedDawAssignerFunction f1 = new(new FunctionId("F1", regularity, regular), f1Names, DawControlMessage.Control_F1);
            StoreAssignerFunction(f1);
            RegisterCommand(f1.Id);

            SwitchLedDawAssignerFunction f8 = new(new FunctionId("F8", regularity, regular), f8Names, DawControlMessage.Control_F8);
            StoreAssignerFunction(f8);
            RegisterCommand(f8.Id);

            // One shared set instance. All six automation-mode functions below receive this same
            // object, so a new mode added to the group must be given this instance rather than a
            // fresh one.
            MomentarySwitchLedDawAssignerFunctionIntercancelSet autoOffAutoReadAutoWriteAutoTrimAutoLatchAutoTouchFunctionSet = new();

            // Declared with the base type but built as
            // IntercancellingSwitchLedDawAssignerFunction, which takes the shared set as an extra
            // argument. Its trailing arguments are true, false, where the send functions pass
            // true, true.
            SwitchLedDawAssignerFunction autoOffFunction = new IntercancellingSwitchLedDawAssignerFunction(new FunctionId("AutoOff", regularity, regular), autoOffNames, DawControlMessage.Control_AutoOffMode, autoOffAutoReadAutoWriteAutoTrimAutoLatchAutoTouchFunctionSet, true, false);
            StoreAssignerFunction(autoOffFunction, LedColourType.Cyan);
            // The MomentaryToLatchSwitch reference is discarded, so this class keeps no handle to
            // it. Each automation mode gets one whose name starts with "HoldLatch." and whose last
            // argument is true. The editing modifiers further down instead use "Latch." names with
            // false.
            _ = new MomentaryToLatchSwitch(autoOffFunction.Id, "HoldLatch.AutoOff", true);
            RegisterCommand(autoOffFunction.Id);

            SwitchLedDawAssignerFunction autoReadFunction = new IntercancellingSwitchLedDawAssignerFunction(new FunctionId("AutoRead", regularity, regular), autoReadNames, DawControlMessage.Control_AutoReadMode, autoOffAutoReadAutoWriteAutoTrimAutoLatchAutoTouchFunctionSet, true, false);
            StoreAssignerFunction(autoReadFunction, LedColourType.Cyan);
            _ = new MomentaryToLatchSwitch(autoReadFunction.Id, "HoldLatch.AutoRead", true);
            RegisterCommand(autoReadFunction.Id);

            SwitchLedDawAssignerFunction autoWriteFunction = new IntercancellingSwitchLedDawAssignerFunction(new FunctionId("AutoWrite", regularity, regular), autoWriteNames, DawControlMessage.Control_AutoWriteMode, autoOffAutoReadAutoWriteAutoTrimAutoLatchAutoTouchFunctionSet, true, false);
            StoreAssignerFunction(autoWriteFunction, LedColourType.Cyan);
            _ = new MomentaryToLatchSwitch(autoWriteFunction.Id, "HoldLatch.AutoWrite", true);
            RegisterCommand(autoWriteFunction.Id);

            SwitchLedDawAssignerFunction autoLatchFunction = new IntercancellingSwitchLedDawAssignerFunction(new FunctionId("AutoLatch", regularity, regular), autoLatchNames, DawControlMessage.Control_AutoLatchMode, autoOffAutoReadAutoWriteAutoTrimAutoLatchAutoTouchFunctionSet, true, false);
            StoreAssignerFunction(autoLatchFunction, LedColourType.Cyan);
            _ = new MomentaryToLatchSwitch(autoLatchFunction.Id, "HoldLatch.AutoLatch", true);
            RegisterCommand(autoLatchFunction.Id);

            SwitchLedDawAssignerFunction autoTouchFunction = new IntercancellingSwitchLedDawAssignerFunction(new FunctionId("AutoTouch", regularity, regular), autoTouchNames, DawControlMessage.Control_AutoTouchMode, autoOffAutoReadAutoWriteAutoTrimAutoLatchAutoTouchFunctionSet, true, false);
            StoreAssignerFunction(autoTouchFunction, LedColourType.Cyan);
            _ = new MomentaryToLatchSwitch(autoTouchFunction.Id, "HoldLatch.AutoTouch", true);
            RegisterCommand(autoTouchFunction.Id);

            // Last member of the shared set. The set ends up holding the six modes Off, Read,
            // Write, Latch, Touch and Trim.
            SwitchLedDawAssignerFunction autoTrimFunction = new IntercancellingSwitchLedDawAssignerFunction(new FunctionId("AutoTrim", regularity, regular), autoTrimNames, DawControlMessage.Control_AutoTrimMode, autoOffAutoReadAutoWriteAutoTrimAutoLatchAutoTouchFunctionSet, true, false);
            StoreAssignerFunction(autoTrimFunction, LedColourType.Cyan);
            _ = new MomentaryToLatchSwitch(autoTrimFunction.Id, "HoldLatch.AutoTrim", true);
            RegisterCommand(autoTrimFunction.Id);

            // From Play through GotoMarker1, every registered function passes true to
            // RegisterCommand. On the instance that registers commands, each of these also gets a
            // hidden forwarding function built by RegisterKeywordForwarder.
            SwitchLedDawAssignerFunction playFunction = new(new FunctionId("Play", regularity, regular), playNames, DawControlMessage.Control_Play);
            StoreAssignerFunction(playFunction, LedColourType.Cyan);
            RegisterCommand(playFunction.Id, true);

            // Stored without a colour, whereas Play is given cyan.
            SwitchLedDawAssignerFunction stopFunction = new(new FunctionId("Stop", regularity, regular), stopNames, DawControlMessage.Control_Stop);
            StoreAssignerFunction(stopFunction);
            RegisterCommand(stopFunction.Id, true);

            SwitchLedDawAssignerFunction recFunction = new(new FunctionId("Rec", regularity, regular), recNames, DawControlMessage.Control_Record, true, true);
            StoreAssignerFunction(recFunction, LedColourType.Red);
            RegisterCommand(recFunction.Id, true);

            SwitchLedDawAssignerFunction rwFunction = new(new FunctionId("Rw", regularity, regular), rwNames, DawControlMessage.Control_Rw, true, true);
            StoreAssignerFunction(rwFunction, LedColourType.Cyan);
            RegisterCommand(rwFunction.Id, true);

            SwitchLedDawAssignerFunction fwFunction = new(new FunctionId("Fw", regularity, regular), fwNames, DawControlMessage.Control_Fw, true, true);
            StoreAssignerFunction(fwFunction, LedColourType.Cyan);
            RegisterCommand(fwFunction.Id, true);

            // The nudge keys pass true, false, the same pair as the automation modes and the
            // keypad keys, rather than the true, true given to Rw and Fw.
            SwitchLedDawAssignerFunction nudgeUpFunction = new(new FunctionId("NudgeUp", regularity, regular), nudgeUpNames, DawControlMessage.Control_NudgeUp, true, false);
            StoreAssignerFunction(nudgeUpFunction, LedColourType.Cyan);
            RegisterCommand(nudgeUpFunction.Id, true);

            SwitchLedDawAssignerFunction nudgeDownFunction = new(new FunctionId("NudgeDown", regularity, regular), nudgeDownNames, DawControlMessage.Control_NudgeDown, true, false);
            StoreAssignerFunction(nudgeDownFunction, LedColourType.Cyan);
            RegisterCommand(nudgeDownFunction.Id, true);

#pragma warning disable format

            // The trailing number comment is left as it stands; nothing in this class reads it.
            SwitchLedDawAssignerFunction rtzFunction = new(new FunctionId("Rtz", regularity, regular), rtzNames, DawControlMessage.Control_RTZ);	//29
            StoreAssignerFunction(rtzFunction);
            RegisterCommand(rtzFunction.Id, true);

#pragma warning restore format

            SwitchLedDawAssignerFunction endFunction = new(new FunctionId("End", regularity, regular), endNames, DawControlMessage.Control_End);
            StoreAssignerFunction(endFunction);
            RegisterCommand(endFunction.Id, true);

            SwitchLedDawAssignerFunction loopFunction = new(new FunctionId("Loop", regularity, regular), loopNames, DawControlMessage.Control_Loop);
            StoreAssignerFunction(loopFunction, LedColourType.Cyan);
            RegisterCommand(loopFunction.Id, true);

            // Online and QuickPunch pass true, true and cyan, and both register with the keyword
            // forwarder.
            SwitchLedDawAssignerFunction onLineFunction = new(new FunctionId("Online", regularity, regular), onlineNames, DawControlMessage.Control_Online, true, true);
            StoreAssignerFunction(onLineFunction, LedColourType.Cyan);
            RegisterCommand(onLineFunction.Id, true);

            SwitchLedDawAssignerFunction quickPunchFunction = new(new FunctionId("QuickPunch", regularity, regular), quickPunchNames, DawControlMessage.Control_QuickPunch, true, true);
            StoreAssignerFunction(quickPunchFunction, LedColourType.Cyan);
            RegisterCommand(quickPunchFunction.Id, true);

#pragma warning disable format

            // ToStart, ToEnd and Fill are stored but never passed to RegisterCommand. They
            // therefore get neither a command-table entry nor a keyword forwarder.
            SwitchLedDawAssignerFunction toStartFunction = new(new FunctionId("ToStart", regularity, regular), toStartNames, DawControlMessage.Control_ToStart);	//223
            StoreAssignerFunction(toStartFunction);

            SwitchLedDawAssignerFunction toEndFunction = new(new FunctionId("ToEnd", regularity, regular), toEndNames, DawControlMessage.Control_ToEnd);	//224
            StoreAssignerFunction(toEndFunction);

            SwitchLedDawAssignerFunction fillTimeOrRepairVersionFunction = new(new FunctionId("Fill", regularity, regular), fillNames, DawControlMessage.Control_FillTimeOrRepairVersion);	//225
            StoreAssignerFunction(fillTimeOrRepairVersionFunction);

#pragma warning restore format

            // Registration with the keyword forwarder resumes here and continues through
            // GotoMarker1.
            SwitchLedDawAssignerFunction prevFunction = new(new FunctionId("Prev", regularity, regular), prevNames, DawControlMessage.Control_Prev);	//226
            StoreAssignerFunction(prevFunction);
            RegisterCommand(prevFunction.Id, true);

#pragma warning disable format

            SwitchLedDawAssignerFunction nextFunction = new(new FunctionId("Next", regularity, regular), nextNames, DawControlMessage.Control_Next);	//227
            StoreAssignerFunction(nextFunction);
            RegisterCommand(nextFunction.Id, true);

            SwitchLedDawAssignerFunction gotoMarker1Function = new(new FunctionId("GotoMarker1", regularity, regular), gotoMarker1Names, DawControlMessage.Control_GotoMarker1);	//228
            StoreAssignerFunction(gotoMarker1Function);
            RegisterCommand(gotoMarker1Function.Id, true);

            // The four editing modifiers (Shift, Option, Alt and Control) share magenta and pass
            // true, true. Each also gets a MomentaryToLatchSwitch named with the "Latch." prefix
            // and false. They register without a keyword forwarder, because withKeyword is left at
            // false.
            SwitchLedDawAssignerFunction edShiftFunction = new(new FunctionId("EdShift", regularity, regular), edShiftNames, DawControlMessage.Comms_Shift, true, true);	//168
            StoreAssignerFunction(edShiftFunction, LedColourType.Magenta);
            _ = new MomentaryToLatchSwitch(edShiftFunction.Id, "Latch.EdShift", false);
            RegisterCommand(edShiftFunction.Id);

            SwitchLedDawAssignerFunction edOptionFunction = new(new FunctionId("EdOption", regularity, regular), edOptionNames, DawControlMessage.Comms_Option, true, true);	//173
            StoreAssignerFunction(edOptionFunction, LedColourType.Magenta);
            _ = new MomentaryToLatchSwitch(edOptionFunction.Id, "Latch.EdOption", false);
            RegisterCommand(edOptionFunction.Id);

            SwitchLedDawAssignerFunction edAltFunction = new(new FunctionId("EdAlt", regularity, regular), edAltNames, DawControlMessage.Comms_Alt, true, true);	//172
            StoreAssignerFunction(edAltFunction, LedColourType.Magenta);
            _ = new MomentaryToLatchSwitch(edAltFunction.Id, "Latch.EdAlt", false);
            RegisterCommand(edAltFunction.Id);

            SwitchLedDawAssignerFunction edControlFunction = new(new FunctionId("EdControl", regularity, regular), edControlNames, DawControlMessage.Comms_Control, true, true);	//167
            StoreAssignerFunction(edControlFunction, LedColourType.Magenta);
            _ = new MomentaryToLatchSwitch(edControlFunction.Id, "Latch.EdControl", false);
            RegisterCommand(edControlFunction.Id);

            // Undo and Save pass no trailing booleans and no colour, and register plainly.
            SwitchLedDawAssignerFunction edUndoFunction = new(new FunctionId("EdUndo", regularity, regular), edUndoNames, DawControlMessage.Comms_Undo);	//170
            StoreAssignerFunction(edUndoFunction);
            RegisterCommand(edUndoFunction.Id);

            SwitchLedDawAssignerFunction edSaveFunction = new(new FunctionId("EdSave", regularity, regular), edSaveNames, DawControlMessage.Comms_Save);	//175
            StoreAssignerFunction(edSaveFunction);
            RegisterCommand(edSaveFunction.Id);

            // The keypad keys pass true, false like the nudge keys, but take no colour and
            // register without a keyword forwarder.
            SwitchLedDawAssignerFunction keypadPlusFunction = new(new FunctionId("KeypadPlus", regularity, regular), keypadPlusNames, DawControlMessage.Control_KeyPlus, true, false);	//50
            StoreAssignerFunction(keypadPlusFunction);
            RegisterCommand(keypadPlusFunction.Id);

            SwitchLedDawAssignerFunction keypadMinusFunction = new(new FunctionId("KeypadMinus", regularity, regular), keypadMinusNames, DawControlMessage.Control_KeyMinus, true, false);	//49
            StoreAssignerFunction(keypadMinusFunction);
            RegisterCommand(keypadMinusFunction.Id);

            // The channel and bank step functions all use the plain three-step pattern, with no
            // booleans, colour or keyword forwarder.
            SwitchLedDawAssignerFunction chanDownFunction = new(new FunctionId("ChanDown", regularity, regular), chanDownNames, DawControlMessage.Control_ChanDown);	//80
            StoreAssignerFunction(chanDownFunction);
            RegisterCommand(chanDownFunction.Id);

            SwitchLedDawAssignerFunction chanUpFunction = new(new FunctionId("ChanUp", regularity, regular), chanUpNames, DawControlMessage.Control_ChanUp);	//81
            StoreAssignerFunction(chanUpFunction);
            RegisterCommand(chanUpFunction.Id);

            SwitchLedDawAssignerFunction bankDownFunction = new(new FunctionId("BankDown", regularity, regular), bankDownNames, DawControlMessage.Control_BankDown);	//78
            StoreAssignerFunction(bankDownFunction);
            RegisterCommand(bankDownFunction.Id);

            SwitchLedDawAssignerFunction bankUpFunction = new(new FunctionId("BankUp", regularity, regular), bankUpNames, DawControlMessage.Control_BankUp);	//79
            StoreAssignerFunction(bankUpFunction);
            RegisterCommand(bankUpFunction.Id);

#pragma warning restore format

            // defaultFunction is kept for the SendMuteMode AND combiner, where it is the third
            // input and is paired with false in the flag array. Like the editing modifiers, it
            // gets its own "Latch."-named switch with false.
            SwitchLedDawAssignerFunction defaultFunction = new(new FunctionId("Default", regularity, regular), defaultNames, DawControlMessage.Control_Default);	// 134
            StoreAssignerFunction(defaultFunction);
            _ = new MomentaryToLatchSwitch(defaultFunction.Id, "Latch.Default", false);
            RegisterCommand(defaultFunction.Id);

            // AutoSuspend and AllRecord pass true, true and a colour. The status and auto-enable
            // blocks that follow pass neither.
            SwitchLedDawAssignerFunction autoSuspendFunction = new(new FunctionId("AutoSuspend", regularity, regular), autoSuspendNames, DawControlMessage.Control_AutoSuspendMode, true, true);	//133
            StoreAssignerFunction(autoSuspendFunction, LedColourType.Cyan);
            RegisterCommand(autoSuspendFunction.Id);

            SwitchLedDawAssignerFunction allRecordFunction = new(new FunctionId("AllRecord", regularity, regular), allRecordNames, DawControlMessage.Control_AllRecord, true, true);	//132
            StoreAssignerFunction(allRecordFunction, LedColourType.Red);
            RegisterCommand(allRecordFunction.Id);

            SwitchLedDawAssignerFunction autoStatusFunction = new(new FunctionId("AutoStatus", regularity, regular), autoStatusNames, DawControlMessage.Control_AutoStatus);	//184
            StoreAssignerFunction(autoStatusFunction);
            RegisterCommand(autoStatusFunction.Id);

            SwitchLedDawAssignerFunction groupStatusFunction = new(new FunctionId("GroupStatus", regularity, regular), groupStatusNames, DawControlMessage.Control_GroupStatus);	//187
            StoreAssignerFunction(groupStatusFunction);
            RegisterCommand(groupStatusFunction.Id);

            SwitchLedDawAssignerFunction groupSuspendFunction = new(new FunctionId("GroupSuspend", regularity, regular), groupSuspendNames, DawControlMessage.Control_GroupSuspend);	//185
            StoreAssignerFunction(groupSuspendFunction);
            RegisterCommand(groupSuspendFunction.Id);

            // The six auto-enable blocks all use the plain pattern. Their FunctionId names do not
            // all match their message names; for example, AutoEnablePlugin sends
            // Control_AutoEnableRemote.
            SwitchLedDawAssignerFunction autoEnablePluginFunction = new(new FunctionId("AutoEnablePlugin", regularity, regular), autoEnablePluginNames, DawControlMessage.Control_AutoEnableRemote);	//195
            StoreAssignerFunction(autoEnablePluginFunction);
            RegisterCommand(autoEnablePluginFunction.Id);

            SwitchLedDawAssignerFunction autoEnableFaderFunction = new(new FunctionId("AutoEnableFader", regularity, regular), autoEnableFaderNames, DawControlMessage.Control_AutoEnableFader);	//197
            StoreAssignerFunction(autoEnableFaderFunction);
            RegisterCommand(autoEnableFaderFunction.Id);

            SwitchLedDawAssignerFunction autoEnableSendFunction = new(new FunctionId("AutoEnableSend", regularity, regular), autoEnableSendNames, DawControlMessage.Control_AutoEnableSend);	//199
            StoreAssignerFunction(autoEnableSendFunction);
            RegisterCommand(autoEnableSendFunction.Id);

            SwitchLedDawAssignerFunction autoEnablePanFunction = new(new FunctionId("AutoEnablePan", regularity, regular), autoEnablePanNames, DawControlMessage.Control_AutoEnablePan);	//196
            StoreAssignerFunction(autoEnablePanFunction);
            RegisterCommand(autoEnablePanFunction.Id);

            SwitchLedDawAssignerFunction autoEnableMuteFunction = new(new FunctionId("AutoEnableMute", regularity, regular), autoEnableMuteNames, DawControlMessage.Control_AutoEnableMute);	//200
            StoreAssignerFunction(autoEnableMuteFunction);
            RegisterCommand(autoEnableMuteFunction.Id);

            SwitchLedDawAssignerFunction autoEnableSendMuteFunction = new(new FunctionId("AutoEnableSendMute", regularity, regular), autoEnableSendMuteNames, DawControlMessage.Control_AutoEnableSendMute);	//198
            StoreAssignerFunction(autoEnableSendMuteFunction);
            RegisterCommand(autoEnableSendMuteFunction.Id);

            // The five window functions pass true, true but take no colour, and none has a keyword
            // forwarder.
            SwitchLedDawAssignerFunction transportFunction = new(new FunctionId("TransportWindow", regularity, regular), transportWindowNames, DawControlMessage.Control_TransportWindow, true, true);	//129
            StoreAssignerFunction(transportFunction);
            RegisterCommand(transportFunction.Id);

            SwitchLedDawAssignerFunction editFunction = new(new FunctionId("EditWindow", regularity, regular), editWindowNames, DawControlMessage.Control_EditWindow, true, true);	//126
            StoreAssignerFunction(editFunction);
            RegisterCommand(editFunction.Id);

            SwitchLedDawAssignerFunction mixFunction = new(new FunctionId("MixWindow", regularity, regular), mixWindowNames, DawControlMessage.Control_MixWindow, true, true);	//127
            StoreAssignerFunction(mixFunction);
            RegisterCommand(mixFunction.Id);

            SwitchLedDawAssignerFunction altFunction = new(new FunctionId("AltWindow", regularity, regular), altWindowNames, DawControlMessage.Control_AltWindow, true, true);	//131
            StoreAssignerFunction(altFunction);
            RegisterCommand(altFunction.Id);

            SwitchLedDawAssignerFunction memFunction = new(new FunctionId("MemWindow", regularity, regular), memWindowNames, DawControlMessage.Control_MemWindow, true, true);	//128
            StoreAssignerFunction(memFunction);
            RegisterCommand(memFunction.Id);


            // Split over several lines but the same pattern as the blocks above: true, true, no
            // colour, plain registration.
            SwitchLedDawAssignerFunction footStopPlayFunction = new(
                new FunctionId("FootStopPlay", regularity, regular), footStopPlayNames,
                DawControlMessage.Control_FootStopPlay,
                true, true);
            StoreAssignerFunction(footStopPlayFunction);
            RegisterCommand(footStopPlayFunction.Id);

            SwitchLedDawAssignerFunction footRecFunction = new(
                new FunctionId("FootRec", regularity, regular), footRecNames,
                DawControlMessage.Control_FootRecord,
                true, true);	//18
            StoreAssignerFunction(footRecFunction);
            RegisterCommand(footRecFunction.Id);

            // A label function rather than a switch. It is stored only: no variable keeps it and
            // it is not registered, so nothing later in the constructor refers to it.
            StoreAssignerFunction(new LabelDawAssignerFunction(new FunctionId("CentreScrib", regularity, regular), centreScribNames, DawControlMessage.Touch_Scribble, 8, DisplayAs.centred));

            // Combines the five send functions by their Ids, selected in the order A to E. The
            // reference is kept because its Id becomes the first input of SendMuteMode on the next
            // statement, so this line has to come first.
            OrSwitchFunction anySendSelectedAssign = new("AnySendSelected", regularity, regular, 0, anySendSelectedNames, new[] { sndAFunction, sndBFunction, sndCFunction, sndDFunction, sndEFunction }.Select(_ => _.Id)
                .ToArray(), OrSwitchFunction.SwitchInputBehaviour.On, LedColourType.Custom, false, false, null, null);

            // The three input Ids are wrapped as NetworkFunctionId. The flag array lines up with
            // them by position: AnySendSelected and Mute get true, and Default gets false.
            // Reordering the inputs without reordering the flags would pair the wrong flag with
            // each input. The reference is discarded.
            _ = new AndSwitchFunction("SendMuteMode", regularity, regular,
                0, sendMuteModeNames,
                new[] { anySendSelectedAssign.Id, muteFunction.Id, defaultFunction.Id }
                    .Select(_ => new NetworkFunctionId(_)).ToArray(),
                false, false, LedColourType.Custom, false, new[] { true, true, false }, null);

            // Called once, after every function and combiner above has been created, so it must
            // stay the last statement of the constructor.
            CloseDeployment();
        }

        /// <summary>
        /// Adds a function's name and Index to the shared option list, and optionally a keyword
        /// forwarder. It does both only on the instance whose regular is the minimum for its
        /// regularity. Other instances of the same regularity call it too, but it returns without
        /// doing anything.
        /// </summary>
        private void RegisterCommand(FunctionId functionId, bool withKeyword = false)
        {
            // Gate that keeps one entry per name. For example, if Min returns 1 for this
            // regularity, the instance built with regular 1 joins each command, while one built
            // with regular 2 adds nothing.
            if (Regular == PRIRORA.NetworkTypes.AssignerRegularityHelper.Min(Regularity))
            {
                // Only the name and Index reach the table; the regularity is not passed. Without
                // the gate above, every instance would join the same pair again.
                commandTable.JoinCommand(functionId.Name, functionId.Index);
                if (withKeyword)
                {
                    // The keyword id reuses the name and Index but swaps in
                    // AssignerRegularity.Keyword and 0 as its third argument.
                    // RegisterKeywordForwarder reads only the Name and Index from it.
                    RegisterKeywordForwarder(
                        new FunctionId(functionId.Name, AssignerRegularity.Keyword,
                            0, functionId.Index));
                }
            }
        }

        /// <summary>
        /// Creates one hidden forwarding function per keyword-enabled command. It rebuilds ids from
        /// the keyword id's Name and Index, so a name change in the constructor carries through
        /// here automatically.
        /// </summary>
        private void RegisterKeywordForwarder(FunctionId keywordId)
        {
            // The forwarder's own id: same name and Index, but Hidden regularity and 0 in the
            // third position.
            FunctionId functionId = new(keywordId.Name, AssignerRegularity.Hidden,
                0, keywordId.Index);

            // The first entry is NoFunctionId, followed by one keyword-regularity id per value
            // from AllRegulars, each with the command's name and Index. NoFunctionId therefore
            // sits at position 0 and the keyword ids start at position 1.
            FunctionId[] allSenseIds = new[]
            {
                CommonFunctionIds.NoFunctionId
            }.Concat(PRIRORA.NetworkTypes.AssignerRegularityHelper.AllRegulars(AssignerRegularity.Keyword).Select(
                _ => new FunctionId(keywordId.Name, AssignerRegularity.Keyword,
                    _, keywordId.Index))).ToArray();

            // The lambda maps an incoming int to a number matching allSenseIds positions. A value
            // equal to SolutionLoader.namesMap gives 0, the NoFunctionId slot. Any other value v
            // gives v minus Min(Keyword) plus 1. For example, if Min(Keyword) is 1, value 1 gives
            // 1 and value 3 gives 3; the plus one skips the NoFunctionId entry.
            _ = new FunctionForwardingAssignerFunction<RealValueEventArgs>(
                functionId, DialogAttribute.parentId, AssignerFunctionLocation.AudioServer,
                _ => _.RealValueAsInt != SolutionLoader.namesMap
                    ? _.RealValueAsInt - PRIRORA.NetworkTypes.AssignerRegularityHelper.Min(AssignerRegularity.Keyword) + 1 : 0,
                AssignerFunctionLocation.AudioServer, allSenseIds);
        }
    }
}
