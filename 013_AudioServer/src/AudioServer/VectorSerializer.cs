/*
 * Builds a DAW-control image table by registering one assigner function per named control, each
 * keyed by a FunctionId made from the constructor's regularity and index and given a static label
 * array, a DawControlMessage and sometimes an LED colour. After most registrations HideGroup runs.
 * It acts only on the instance whose Regular is the lowest for its Regularity: it disposes the
 * matching group in the XmlFileTree passed to the constructor and, when asked, builds a
 * per-console forwarder through TestProject. TestProject maps an incoming integer either to one of
 * the per-controlled-DAW copies of a function or to NoFunctionId. The constructor ends by
 * combining the send, mute and Default switches into Or and And functions and then calling
 * RegisterImage.
 */
using System;
using System.Linq;
using PRIRORA.DawControl;
using PRIRORA.DawControl.Assigner.DawAssignerFunctions;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;

namespace AudioServer
{
    /// <summary>
    /// Image table whose contents are all fixed in the constructor; the class has no public members
    /// besides that constructor.
    /// </summary>
    class VectorSerializer : ImageTable
    {
        /// <summary>
        /// Tree that HideGroup calls DisposeGroup on. It is set once in the constructor and may be
        /// shared with other instances, since it comes from outside.
        /// </summary>
        private readonly XmlFileTree addressLength;

        /// <summary>
        /// Passes nameToken and reasonCount on to the base together with the DawControl section, a
        /// Yellow LED colour and true. Every FunctionId below reuses the same nameToken and
        /// reasonCount, so two instances built with the same pair produce the same ids.
        /// </summary>
        public VectorSerializer(PRIRORA.NetworkTypes.AssignerRegularity nameToken, int reasonCount, XmlFileTree syncObjectLength)
            : base(nameToken, reasonCount, PRIRORA.NetworkTypes.AutoSection.DawControl, PRIRORA.NetworkTypes.LedColourType.Yellow, true)
        {
            // This must be assigned before the first HideGroup call below, because HideGroup
            // dereferences addressLength.
            addressLength = syncObjectLength;

            // sendA to sendE, mute and defaultLatch are kept in their own variables because the Or
            // and And functions at the end need their Ids. The variable function is reused for
            // every control whose id is needed only for the HideGroup call that follows it.
            SwitchLedDawAssignerFunction function, sendA, sendB, sendC, sendD, sendE, mute, defaultLatch;

            // Each control follows the same pattern: create the function, store it with an
            // optional colour, then pass its Id to HideGroup. The two trailing true arguments are
            // the same for most controls; the ones that differ are noted where they occur.
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("Pan", nameToken, reasonCount), lastHandler, DawControlMessage.CsPan, true, true), PRIRORA.NetworkTypes.LedColourType.Orange);
            // A call without the second argument uses the default of false, so only DisposeGroup
            // can run and no per-console forwarder is built.
            HideGroup(function.Id);
            StoreAssignerFunction(sendA = new SwitchLedDawAssignerFunction(new FunctionId("SendA", nameToken, reasonCount), variableHeader, DawControlMessage.CsSendA, true, true), PRIRORA.NetworkTypes.LedColourType.Blue);
            HideGroup(sendA.Id);
            StoreAssignerFunction(sendB = new SwitchLedDawAssignerFunction(new FunctionId("SendB", nameToken, reasonCount), version, DawControlMessage.CsSendB, true, true), PRIRORA.NetworkTypes.LedColourType.Blue);
            HideGroup(sendB.Id);
            StoreAssignerFunction(sendC = new SwitchLedDawAssignerFunction(new FunctionId("SendC", nameToken, reasonCount), rootPropStore, DawControlMessage.CsSendC, true, true), PRIRORA.NetworkTypes.LedColourType.Blue);
            HideGroup(sendC.Id);
            StoreAssignerFunction(sendD = new SwitchLedDawAssignerFunction(new FunctionId("SendD", nameToken, reasonCount), pathDisposed, DawControlMessage.CsSendD, true, true), PRIRORA.NetworkTypes.LedColourType.Blue);
            HideGroup(sendD.Id);
            StoreAssignerFunction(sendE = new SwitchLedDawAssignerFunction(new FunctionId("SendE", nameToken, reasonCount), namesHandle, DawControlMessage.CsSendE, true, true), PRIRORA.NetworkTypes.LedColourType.Blue);
            HideGroup(sendE.Id);
            StoreAssignerFunction(mute = new SwitchLedDawAssignerFunction(new FunctionId("Mute", nameToken, reasonCount), childWrapper, DawControlMessage.CsMute, true, true), PRIRORA.NetworkTypes.LedColourType.Red);
            HideGroup(mute.Id);

            // Flip passes an explicit null colour, while F1, F8 and others call the overload that
            // takes no colour at all.
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("Flip", nameToken, reasonCount), activeValues, DawControlMessage.CsFlip, true, true), null);
            HideGroup(function.Id);

            // These two function keys take no colour argument and are hidden without a forwarder.
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("F1", nameToken, reasonCount), nextUrl, DawControlMessage.F1, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("F8", nameToken, reasonCount), containerPosition, DawControlMessage.F8, true, true));
            HideGroup(function.Id);

            // A single set is shared by all six automation-mode functions below. That sharing is
            // what links AutoOff, AutoRead, AutoWrite, AutoLatch, AutoTouch and AutoTrim as one
            // intercancelling group, so a new mode must be given this same momentaryStore to join
            // it.
            var momentaryStore=new MomentarySwitchLedDawAssignerFunctionIntercancelSet();

            // Automation modes use the intercancelling variant and pass false as their last flag,
            // unlike the plain switches, which pass true, true.
            StoreAssignerFunction(function = new IntercancellingSwitchLedDawAssignerFunction(new FunctionId("AutoOff", nameToken, reasonCount), wrapperAvailable, DawControlMessage.AmOff, momentaryStore, true, false), PRIRORA.NetworkTypes.LedColourType.Purple);
            // Automation modes get a MomentaryToLatchSwitch named with the HoldLatch prefix and a
            // true flag. The modifier keys and Default further down use the Latch prefix and
            // false.
            new MomentaryToLatchSwitch(function.Id, "HoldLatch.AutoOff", true);
            HideGroup(function.Id);

            StoreAssignerFunction(function = new IntercancellingSwitchLedDawAssignerFunction(new FunctionId("AutoRead", nameToken, reasonCount), timerHeader, DawControlMessage.AmRead, momentaryStore, true, false), PRIRORA.NetworkTypes.LedColourType.Purple);
            new MomentaryToLatchSwitch(function.Id, "HoldLatch.AutoRead", true);
            HideGroup(function.Id);

            StoreAssignerFunction(function = new IntercancellingSwitchLedDawAssignerFunction(new FunctionId("AutoWrite", nameToken, reasonCount), optionsCount, DawControlMessage.AmWrite, momentaryStore, true, false), PRIRORA.NetworkTypes.LedColourType.Purple);
            new MomentaryToLatchSwitch(function.Id, "HoldLatch.AutoWrite", true);
            HideGroup(function.Id);

            StoreAssignerFunction(function = new IntercancellingSwitchLedDawAssignerFunction(new FunctionId("AutoLatch", nameToken, reasonCount), activeLine, DawControlMessage.AmLatch, momentaryStore, true, false), PRIRORA.NetworkTypes.LedColourType.Purple);
            new MomentaryToLatchSwitch(function.Id, "HoldLatch.AutoLatch", true);
            HideGroup(function.Id);

            StoreAssignerFunction(function = new IntercancellingSwitchLedDawAssignerFunction(new FunctionId("AutoTouch", nameToken, reasonCount), urlLength, DawControlMessage.AmTouch, momentaryStore, true, false), PRIRORA.NetworkTypes.LedColourType.Purple);
            new MomentaryToLatchSwitch(function.Id, "HoldLatch.AutoTouch", true);
            HideGroup(function.Id);

            StoreAssignerFunction(function = new IntercancellingSwitchLedDawAssignerFunction(new FunctionId("AutoTrim", nameToken, reasonCount), containerLength, DawControlMessage.AmTrim, momentaryStore, true, false), PRIRORA.NetworkTypes.LedColourType.Purple);
            new MomentaryToLatchSwitch(function.Id, "HoldLatch.AutoTrim", true);
            HideGroup(function.Id);

            // From Play through QuickPunch, and for Prev, Next and GotoMarker1, HideGroup gets
            // true. When it acts, it also builds a per-console forwarder to the per-controlled-DAW
            // copies of the control.
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("Play", nameToken, reasonCount), uriHeader, DawControlMessage.TcPlay, true, true), PRIRORA.NetworkTypes.LedColourType.Purple);
            HideGroup(function.Id, true);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("Stop", nameToken, reasonCount), timerCount, DawControlMessage.TcStop, true, true));
            HideGroup(function.Id, true);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("Rec", nameToken, reasonCount), logCount, DawControlMessage.TcRec, true, true), PRIRORA.NetworkTypes.LedColourType.Red);
            HideGroup(function.Id, true);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("Rw", nameToken, reasonCount), syncObjectToken, DawControlMessage.TcRw, true, true), PRIRORA.NetworkTypes.LedColourType.Purple);
            HideGroup(function.Id, true);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("Fw", nameToken, reasonCount), activeId, DawControlMessage.TcFw, true, true), PRIRORA.NetworkTypes.LedColourType.Purple);
            HideGroup(function.Id, true);
            // The last flag is false here and for NudgeDown, as it is for the keypad keys. NudgeUp
            // sends TcNudgeRight and NudgeDown sends TcNudgeLeft.
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("NudgeUp", nameToken, reasonCount), categoryInitialized, DawControlMessage.TcNudgeRight, true, false), PRIRORA.NetworkTypes.LedColourType.Purple);
            HideGroup(function.Id, true);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("NudgeDown", nameToken, reasonCount), optionsAvailable, DawControlMessage.TcNudgeLeft, true, false), PRIRORA.NetworkTypes.LedColourType.Purple);
            HideGroup(function.Id, true);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("Rtz", nameToken, reasonCount), lastKeywords, DawControlMessage.TcRtz, true, true));
            HideGroup(function.Id, true);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("End", nameToken, reasonCount), uriInstance, DawControlMessage.TcEnd, true, true));
            HideGroup(function.Id, true);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("Loop", nameToken, reasonCount), childNode, DawControlMessage.TcLoop, true, true), PRIRORA.NetworkTypes.LedColourType.Purple);
            HideGroup(function.Id, true);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("Online", nameToken, reasonCount), timerToken, DawControlMessage.TcOnLine, true, true), PRIRORA.NetworkTypes.LedColourType.Purple);
            HideGroup(function.Id, true);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("QuickPunch", nameToken, reasonCount), nameID, DawControlMessage.TcPunch, true, true), PRIRORA.NetworkTypes.LedColourType.Purple);
            HideGroup(function.Id, true);

            // ToStart, ToEnd and Fill are stored without their ids being captured and never reach
            // HideGroup, so no group disposal or forwarder happens for them.
            StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("ToStart", nameToken, reasonCount), lastUrl, DawControlMessage.ToStart, true, true));
            StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("ToEnd", nameToken, reasonCount), nextOutput, DawControlMessage.ToEnd, true, true));
            StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("Fill", nameToken, reasonCount), activeCaption, DawControlMessage.Fill, true, true));
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("Prev", nameToken, reasonCount), parentWrapper, DawControlMessage.Prev, true, true));
            HideGroup(function.Id, true);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("Next", nameToken, reasonCount), lineList, DawControlMessage.Next, true, true));
            HideGroup(function.Id, true);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("GotoMarker1", nameToken, reasonCount), fontCount, DawControlMessage.GotoMarker1, true, true));
            HideGroup(function.Id, true);
            // The editing modifiers (Shift, Option, Alt, Control) are white and each gets a
            // Latch-prefixed MomentaryToLatchSwitch with a false flag. They are hidden without a
            // forwarder.
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("EdShift", nameToken, reasonCount), namesDisposed, DawControlMessage.EdShift, true, true), PRIRORA.NetworkTypes.LedColourType.White);
            new MomentaryToLatchSwitch(function.Id, "Latch.EdShift", false);
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("EdOption", nameToken, reasonCount), cancel, DawControlMessage.EdOption, true, true), PRIRORA.NetworkTypes.LedColourType.White);
            new MomentaryToLatchSwitch(function.Id, "Latch.EdOption", false);
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("EdAlt", nameToken, reasonCount), currentName, DawControlMessage.EdAlt, true, true), PRIRORA.NetworkTypes.LedColourType.White);
            new MomentaryToLatchSwitch(function.Id, "Latch.EdAlt", false);
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("EdControl", nameToken, reasonCount), optionsList, DawControlMessage.EdCtrl, true, true), PRIRORA.NetworkTypes.LedColourType.White);
            new MomentaryToLatchSwitch(function.Id, "Latch.EdControl", false);
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("EdUndo", nameToken, reasonCount), parentFont, DawControlMessage.EdUndo, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("EdSave", nameToken, reasonCount), wrapperPosition, DawControlMessage.EdSave, true, true));
            HideGroup(function.Id);
            // The keypad plus and minus keys pass false as their last flag, like the nudge keys.
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("KeypadPlus", nameToken, reasonCount), parentUrl, DawControlMessage.KpPlus, true, false));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("KeypadMinus", nameToken, reasonCount), line, DawControlMessage.KpMinus, true, false));
            HideGroup(function.Id);
            // The channel and bank stepping keys are plain switches with no colour and are hidden
            // without a forwarder.
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("ChanDown", nameToken, reasonCount), logHeader, DawControlMessage.BanksChanLeft, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("ChanUp", nameToken, reasonCount), sessionLength, DawControlMessage.BanksChanRight, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("BankDown", nameToken, reasonCount), fontHandle, DawControlMessage.BanksBankLeft, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("BankUp", nameToken, reasonCount), filterHeader, DawControlMessage.BanksBankRight, true, true));
            HideGroup(function.Id);

            // Default goes into its own variable because its Id is the third input of SendMuteMode
            // below. It also gets a Latch switch like the modifier keys.
            StoreAssignerFunction(defaultLatch = new SwitchLedDawAssignerFunction(new FunctionId("Default", nameToken, reasonCount), optionsEnabled, DawControlMessage.CsDefault, true, true));
            new MomentaryToLatchSwitch(defaultLatch.Id, "Latch.Default",false);
            HideGroup(defaultLatch.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("AutoSuspend", nameToken, reasonCount), filterLength, DawControlMessage.CsSuspend, true, true), PRIRORA.NetworkTypes.LedColourType.Purple);
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("AllRecord", nameToken, reasonCount), wrapperCollection, DawControlMessage.CsRdyAll, true, true), PRIRORA.NetworkTypes.LedColourType.Red);
            HideGroup(function.Id);
            // AutoStatus, GroupStatus and GroupSuspend use St messages, and AllRecord and
            // AutoSuspend use Cs messages. All of them are hidden without a forwarder.
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("AutoStatus", nameToken, reasonCount), optionsID, DawControlMessage.StAuto, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("GroupStatus", nameToken, reasonCount), pathSet, DawControlMessage.StGroup, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("GroupSuspend", nameToken, reasonCount), managerCollection, DawControlMessage.StSuspend, true, true));
            HideGroup(function.Id);
            // The six auto-enable switches share one shape: no colour, both flags true, and hidden
            // without a forwarder.
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("AutoEnablePlugin", nameToken, reasonCount), addressList, DawControlMessage.AePlugin, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("AutoEnableFader", nameToken, reasonCount), idCount, DawControlMessage.AeFader, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("AutoEnableSend", nameToken, reasonCount), parentWindow, DawControlMessage.AeSend, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("AutoEnablePan", nameToken, reasonCount), cancelAvailable, DawControlMessage.AePan, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("AutoEnableMute", nameToken, reasonCount), managerInstance, DawControlMessage.AeMute, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("AutoEnableSendMute", nameToken, reasonCount), nodeHandle, DawControlMessage.AeSendMute, true, true));
            HideGroup(function.Id);

            // The window-selection switches send Ws messages. AltWindow's label array holds the
            // same text as EdAlt's but is a separate array.
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("TransportWindow", nameToken, reasonCount), keywordsCache, DawControlMessage.WsTrans, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("EditWindow", nameToken, reasonCount), namesCollection, DawControlMessage.WsEdit, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("MixWindow", nameToken, reasonCount), nameSet, DawControlMessage.WsMix, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("AltWindow", nameToken, reasonCount), rootContainer, DawControlMessage.WsAlt, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("MemWindow", nameToken, reasonCount), fontInitialized, DawControlMessage.WsMem, true, true));
            HideGroup(function.Id);

            // The foot-switch functions follow the same plain pattern as the window switches.
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("FootStopPlay", nameToken, reasonCount), nameLength, DawControlMessage.FootPlay, true, true));
            HideGroup(function.Id);
            StoreAssignerFunction(function = new SwitchLedDawAssignerFunction(new FunctionId("FootRec", nameToken, reasonCount), lastWindow, DawControlMessage.FootRec, true, true));
            HideGroup(function.Id);

            // This is the only label function in the table. It is built with 0x08, string display
            // and true, is not hidden, and its id is not kept.
            StoreAssignerFunction(new LabelDawAssignerFunction(new FunctionId("CentreScrib", nameToken, reasonCount), messageDisposed, DawControlMessage.CentreScribble, 0x08, PRIRORA.NetworkTypes.DisplayAs.DisplayAsString, true));

            // Combines the Ids of the five send switches in the order A to E. The zero, the
            // default enum values, the false flags and the nulls are passed as literals, so
            // changing the OR behaviour means editing these arguments.
            OrSwitchFunction anySendSelected = new OrSwitchFunction("AnySendSelected", nameToken, reasonCount, 0, namesHeader, new SwitchLedDawAssignerFunction[] { sendA, sendB, sendC, sendD, sendE }.Select(send => send.Id).ToArray(), default(OrSwitchFunction.SwitchInputBehaviour), default(PRIRORA.NetworkTypes.LedColourType), false, false, null, null);
            // Combines AnySendSelected, Mute and Default in that order, each wrapped as a
            // NetworkFunctionId. The bool array holds one entry per input in the same order, and
            // the third entry, for Default, is false where the other two are true. Reordering the
            // inputs without reordering the array would attach the flags to the wrong inputs.
            new AndSwitchFunction("SendMuteMode", nameToken, reasonCount, 0, filterID,
                new FunctionId[] { anySendSelected.Id, mute.Id, defaultLatch.Id }.Select(id => new NetworkFunctionId(id)).ToArray(), false, false, default(PRIRORA.NetworkTypes.LedColourType), false, new bool[] { true, true, false }, null);

            // Called only after every function, latch switch, forwarder and combination above has
            // been created. Anything added later in the constructor would come after this call.
            RegisterImage();
        }

        /// <summary>
        /// Label arrays for the functions above. Because they are static readonly, C# initialises
        /// them before any instance constructor runs, so the constructor can use them even though
        /// they are declared after it. Each array object is shared by every instance.
        /// </summary>
        static readonly string[] lastHandler = new string[] { "Pan" };
        static readonly string[] variableHeader = new string[] { "SndA" };
        static readonly string[] version = new string[] { "SndB" };
        static readonly string[] rootPropStore = new string[] { "SndC" };
        static readonly string[] pathDisposed = new string[] { "SndD" };
        static readonly string[] namesHandle = new string[] { "SndE" };
        static readonly string[] childWrapper = new string[] { "Mute" };
        static readonly string[] wrapperAvailable = new string[] { "Off" };
        static readonly string[] timerHeader = new string[] { "Read" };
        static readonly string[] optionsCount = new string[] { "Write" };
        static readonly string[] activeLine = new string[] { "Latch" };
        static readonly string[] urlLength = new string[] { "Touch" };
        static readonly string[] containerLength = new string[] { "Trim" };
        static readonly string[] uriHeader = new string[] { "Play" };
        static readonly string[] timerCount = new string[] { "Stop" };
        static readonly string[] logCount = new string[] { "Rec" };
        /// <summary>
        /// When an array has more than one entry, the entries run from shortest to longest, for
        /// example "Rw" then "&lt;&lt; Rw". New multi-entry labels should keep that order to match
        /// the existing ones.
        /// </summary>
        static readonly string[] syncObjectToken = new string[] { "Rw", "<< Rw" };
        static readonly string[] activeId = new string[] { "Fw", "Fw >>" };
        static readonly string[] categoryInitialized = new string[] { ">" };
        static readonly string[] optionsAvailable = new string[] { "<" };
        static readonly string[] lastKeywords = new string[] { "Rtz" };
        static readonly string[] uriInstance = new string[] { "End" };
        static readonly string[] childNode = new string[] { "Loop" };
        static readonly string[] timerToken = new string[] { "OnLn", "On-Line" };
        static readonly string[] nameID = new string[] { "Punch", "Quick Punch" };
        static readonly string[] lastUrl = new string[] { "To Start" };
        static readonly string[] nextOutput = new string[] { "To End" };
        static readonly string[] activeCaption = new string[] { "Fill" };
        static readonly string[] parentWrapper = new string[] { "Prev" };
        static readonly string[] lineList = new string[] { "Next" };
        /// <summary>
        /// Three variants of increasing length, from "1" to "Goto Marker 1".
        /// </summary>
        static readonly string[] fontCount = new string[] { "1", "Goto 1", "Goto Marker 1" };
        static readonly string[] namesDisposed = new string[] { "Shift" };
        static readonly string[] cancel = new string[] { "Opt/All" };
        static readonly string[] currentName = new string[] { "Alt" };
        static readonly string[] optionsList = new string[] { "Ctrl" };
        static readonly string[] parentFont = new string[] { "Undo" };
        static readonly string[] wrapperPosition = new string[] { "Save" };
        static readonly string[] parentUrl = new string[] { "+" };
        static readonly string[] line = new string[] { "-" };
        /// <summary>
        /// The channel and bank arrays each hold an abbreviated, a medium and a full form, in that
        /// order.
        /// </summary>
        static readonly string[] logHeader = new string[] { "ChDn", "Ch Down", "Chan Down" };
        static readonly string[] sessionLength = new string[] { "ChUp", "Ch Up", "Chan Up" };
        static readonly string[] fontHandle = new string[] { "BkDn", "Bk Down", "Bank Down" };
        static readonly string[] filterHeader = new string[] { "BkUp", "Bk Up", "Bank Up" };
        static readonly string[] activeValues = new string[] { "Flip" };
        static readonly string[] filterLength = new string[] { "AutoSuspend" };
        static readonly string[] optionsEnabled = new string[] { "Default" };
        static readonly string[] wrapperCollection = new string[] { "All Record" };
        static readonly string[] optionsID = new string[] { "Auto", "Auto Status" };
        static readonly string[] pathSet = new string[] { "Group", "Group Status" };
        static readonly string[] managerCollection = new string[] { "Suspend", "Group Suspend" };
        static readonly string[] addressList = new string[] { "AEPl", "AE Plugin" };
        static readonly string[] idCount = new string[] { "AEVl", "AE Vol" };
        static readonly string[] parentWindow = new string[] { "AESV", "AE S Vol" };
        static readonly string[] cancelAvailable = new string[] { "AEPn", "AE Pan" };
        static readonly string[] managerInstance = new string[] { "AEMt", "AE Mute" };
        static readonly string[] nodeHandle = new string[] { "AESM", "AE S Mute" };
        static readonly string[] nextUrl = new string[] { "F1" };
        static readonly string[] containerPosition = new string[] { "F8" };
        static readonly string[] keywordsCache = new string[] { "Transport" };
        static readonly string[] namesCollection = new string[] { "Edit" };
        static readonly string[] nameSet = new string[] { "Mix" };
        /// <summary>
        /// This holds the same text as currentName but is a distinct array used for AltWindow
        /// rather than EdAlt.
        /// </summary>
        static readonly string[] rootContainer = new string[] { "Alt" };
        static readonly string[] fontInitialized = new string[] { "Mem-Loc" };
        static readonly string[] nameLength = new string[] { "Stop/Play", "Foot Stop/Play" };
        static readonly string[] lastWindow = new string[] { "Record", "Foot Record" };
        /// <summary>
        /// Uses the short array-initialiser form; it is equivalent to new string[] { ... }.
        /// </summary>
        static readonly string[] messageDisposed = { "CScb" };
        /// <summary>
        /// This is the label for AnySendSelected, and the next one is the label for SendMuteMode.
        /// Neither is used by a stored switch.
        /// </summary>
        static readonly string[] namesHeader = new string[] { "Sn" };
        static readonly string[] filterID = new string[] { "SnM" };

        /// <summary>
        /// The FunctionId's Name and Index select what is disposed and forwarded, while its
        /// regularity and regular are ignored. The optional bool, despite its name, only decides
        /// whether TestProject also runs.
        /// </summary>
        private void HideGroup(PRIRORA.NetworkTypes.FunctionId nameToken, bool reasonCount = false)
        {
            // The guard compares this instance's Regular with the minimum for its Regularity. If
            // several instances are built with the same regularity and differing reasonCount
            // values, only the lowest one does this work and the others skip the whole method.
            if (Regular == PRIRORA.NetworkTypes.AssignerRegularityHelper.Min(Regularity))
            {
                // The group is disposed by the control's Name and Index, so every instance sharing
                // this tree refers to the same group.
                addressLength.DisposeGroup(nameToken.Name, nameToken.Index);
                if (reasonCount)
                {
                    // The PerControlledDaw regularity and 0 passed here do not affect the result,
                    // because TestProject rebuilds its ids from Name and Index alone.
                    TestProject(new FunctionId(nameToken.Name, AssignerRegularity.PerControlledDaw, 0, nameToken.Index));
                }
            }
        }

        /// <summary>
        /// Builds a forwarder from the per-console function with this Name and Index to a target
        /// list: NoFunctionId first, then one per-controlled-DAW FunctionId for each regular
        /// returned by AllRegulars.
        /// </summary>
        private void TestProject(FunctionId nameToken)
        {
            // The source id is the per-console version of the control, always with regular 0.
            var altProp = new FunctionId(nameToken.Name, AssignerRegularity.PerConsole, 0, nameToken.Index);
            // Index 0 of the target list is NoFunctionId, and index k is the k-th entry from
            // AllRegulars(PerControlledDaw). The mapping lambda below produces indices into this
            // list.
            var currentProp = new FunctionId[] { CommonFunctionIds.NoFunctionId }.Concat(AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerControlledDaw).Select(regular => new FunctionId(nameToken.Name, AssignerRegularity.PerControlledDaw, regular, nameToken.Index))).ToArray();
            // The lambda turns an incoming integer into a target index. A value equal to
            // LineSerializer.childNames gives 0, the NoFunctionId slot. Any other value v gives v
            // minus Min(PerControlledDaw) plus 1. For example, with a minimum of 2, the value 2
            // gives 1 and the value 4 gives 3. That lines up with the target list only when
            // AllRegulars returns consecutive regulars in ascending order starting at the minimum.
            // The forwarder object is constructed here and no reference to it is stored.
            new FunctionForwardingAssignerFunction<RealValueEventArgs>(altProp, StubScope.reasonHeader, AssignerFunctionLocation.AudioServer, args => args.RealValueAsInt != LineSerializer.childNames ? args.RealValueAsInt - AssignerRegularityHelper.Min(AssignerRegularity.PerControlledDaw) + 1 : 0, AssignerFunctionLocation.AudioServer, currentProp);
        }
    }
}
