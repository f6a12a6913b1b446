/*
 * Builds the menu trees that the Assigner offers for choosing soft-key functions: automation
 * commands, transmission and path-live modes, redundancy switching and signal-switcher inputs.
 * Each tree is a MenuListNode hierarchy made of group nodes from the base class's SaveIcon helper.
 * Its leaves are FunctionMenuListNode objects that wrap a SoftKeyFunctionMenuItem, which holds a
 * display name, a function identifier, a regularity and instance number, a location and an
 * optional group label. The automation and path-live providers build one tree per EventMenuType on
 * first request and cache it under a lock. The two static providers rebuild their tree on every
 * call. Where a tree depends on the menu type, only EventDestination gets the extra action-style
 * commands.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    /// <summary>
    /// Implements <see cref="ConditionEditorReferenceToken"/> to provide the available automation commands
    /// for selection in the Assigner.
    /// </summary>
    internal sealed class TemplateTableReferenceToken : ConditionEditorReferenceToken
    {
        /// <summary>
        /// Cache of finished automation trees, one per menu type. An entry is written once and
        /// never replaced or removed, so every later caller for that type receives the same node
        /// instance.
        /// </summary>
        private readonly Dictionary<PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType, PRIRORA.UIFramework.MenuListNode> currentLog = new Dictionary<PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType, PRIRORA.UIFramework.MenuListNode>();
        /// <summary>
        /// Private lock object guarding currentLog, so that concurrent callers cannot build or
        /// store a tree for the same key twice.
        /// </summary>
        private readonly object outputDisposed = new object();

        public TemplateTableReferenceToken() { }

        /// <summary>
        /// Gets the <see cref="PRIRORA.UIFramework.MenuListNode"/> representing the automation commands
        /// corresponding to the <paramref name="outputCollection"/>.
        /// </summary>
        /// <param name="outputCollection"></param>
        /// <returns></returns>
        public PRIRORA.UIFramework.MenuListNode DisconnectNode(PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType outputCollection)
        {
            PRIRORA.UIFramework.MenuListNode result;
            // The lookup, the build and the store all happen inside one lock. A second thread
            // asking for the same type waits and then finds the cached tree instead of building a
            // duplicate. Because callers share the returned node, any change a caller makes to it
            // is seen by every later caller.
            lock (outputDisposed)
            {
                if (!currentLog.TryGetValue(outputCollection, out result))
                {
                    // Built only on a cache miss, so the cost of Increase is paid once per
                    // EventMenuType for the lifetime of this instance.
                    result = Increase(outputCollection);
                    currentLog[outputCollection] = result;
                }
            }
            return result;
        }

        private PRIRORA.UIFramework.MenuListNode Increase(PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType outputCollection)
        {
            // Root node with two children in this order: the "Global commands" group, then the
            // "Modes" group.
            var outList = SaveIcon("Dynamic Automation");
            #region Static Items
            const string AutomationGroup = "Automation";

            // "Global commands" always starts with Auto Enable and Autoglide and always ends with
            // Write on Touch. For EventDestination, seven more commands go between them, giving 10
            // children, while every other menu type gets 3. All of these items are GlobalOnly with
            // instance 0 and carry the "Automation" group label.
            PRIRORA.UIFramework.MenuListNode mixes = SaveIcon("Global commands");
            var autoEnable = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Auto Enable", "AutomationEnable", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, AutomationGroup);
            mixes.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(autoEnable));
            var autoglide = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, AutomationGroup);
            mixes.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(autoglide));
            // Only the EventDestination menu receives the mix-handling commands, from New Mix
            // through Revert. Other menu types show only the enable toggles and Write on Touch.
            if (outputCollection == PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType.EventDestination)
            {
                var newMix = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("New Mix", "AutomationNewMix", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, AutomationGroup);
                mixes.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(newMix));
                var allReplay = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("All Replay", "AllReplay", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, AutomationGroup);
                mixes.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(allReplay));
                var storeMix = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Store Mix", "StoreMix", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, AutomationGroup);
                mixes.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(storeMix));
                var setSectionStart = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, AutomationGroup);
                mixes.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(setSectionStart));
                var clearSectionStart = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, AutomationGroup);
                mixes.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(clearSectionStart));
                var discard = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Discard", "Discard", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, AutomationGroup);
                mixes.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(discard));
                var revert = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Revert", "LoadRevertMixPass", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, AutomationGroup);
                mixes.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(revert));
            }
            var writeOnTouch = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, AutomationGroup);
            mixes.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(writeOnTouch));
            outList.AddChild(mixes);

            // NB. Modes actions need no outputCollection adaptation.
            PRIRORA.UIFramework.MenuListNode automationModeFunctions = SaveIcon("Modes");
            // Eight automation blocks, each crossed with the six modes below. Each block node ends
            // up with seven children: one item per mode, then a separate Snap/Rollback item, which
            // makes 56 leaves under "Modes".
            PRIRORA.NetworkTypes.AutoBlock[] automationRoutes = new PRIRORA.NetworkTypes.AutoBlock[] { PRIRORA.NetworkTypes.AutoBlock.Location, PRIRORA.NetworkTypes.AutoBlock.Pan, PRIRORA.NetworkTypes.AutoBlock.Fader, PRIRORA.NetworkTypes.AutoBlock.Eq1, PRIRORA.NetworkTypes.AutoBlock.Eq2, PRIRORA.NetworkTypes.AutoBlock.Eq3, PRIRORA.NetworkTypes.AutoBlock.Eq4, PRIRORA.NetworkTypes.AutoBlock.Dyn };
            PRIRORA.NetworkTypes.AutomationMode[] automationModes = new PRIRORA.NetworkTypes.AutomationMode[] { PRIRORA.NetworkTypes.AutomationMode.Manual, PRIRORA.NetworkTypes.AutomationMode.Write, PRIRORA.NetworkTypes.AutomationMode.Read, PRIRORA.NetworkTypes.AutomationMode.Touch, PRIRORA.NetworkTypes.AutomationMode.Trim, PRIRORA.NetworkTypes.AutomationMode.SnapRollback };
            foreach (var route in automationRoutes)
            {
                // ToDescription comes from the imported utilities namespace and gives the block's
                // display text. The function identifier below uses the enum's plain ToString name
                // instead.
                string routeName = route.ToDescription();
                PRIRORA.UIFramework.MenuListNode routeNode = SaveIcon(routeName);
                // Per-block group prefix. With the mode description appended, the label reads
                // "Automation: <block description> <mode description>".
                string routeFunctionGroup = AutomationGroup + ": " + routeName + " ";
                foreach (var mode in automationModes)
                {
                    // The function identifier concatenates enum names, so block Fader with mode
                    // Write gives "AutomationModeFader.Write". This call uses the ten-argument
                    // overload, in which the group label is the last argument after two nulls.
                    var automationMode = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(mode.ToDescription(), "AutomationMode" + route + "." + mode, PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, null, null, routeFunctionGroup + mode.ToDescription());
                    routeNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(automationMode));
                }
                // Added after the per-mode loop with the literal suffix ".Snap/Rollback". For Pan
                // its identifier is "AutomationModePan.Snap/Rollback", which differs from the
                // "AutomationModePan.SnapRollback" produced inside the loop from the enum name.
                var snapRollback = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Snap/Rollback", "AutomationMode" + route + ".Snap/Rollback", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, null, null, routeFunctionGroup + "Snap/Rollback");
                routeNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(snapRollback));
                automationModeFunctions.AddChild(routeNode);
            }
            outList.AddChild(automationModeFunctions);
            #endregion
            return outList;
        }
    }

    internal sealed class VectorSettingsReferenceToken : ConditionEditorReferenceToken
    {
        /// <summary>
        /// Cache of path-live trees per menu type. It works the same way as currentLog: each entry
        /// is written once and then shared by every caller.
        /// </summary>
        private readonly Dictionary<PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType, PRIRORA.UIFramework.MenuListNode> captionList = new Dictionary<PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType, PRIRORA.UIFramework.MenuListNode>();
        /// <summary>
        /// Private lock object guarding captionList.
        /// </summary>
        private readonly object childUserData = new object();

        public VectorSettingsReferenceToken() { }

        public PRIRORA.UIFramework.MenuListNode ConnectView(PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType outputCollection)
        {
            PRIRORA.UIFramework.MenuListNode result;
            // Check, build and store run under one lock, so each menu type's tree is built at most
            // once per instance.
            lock (childUserData)
            {
                if (!captionList.TryGetValue(outputCollection, out result))
                {
                    result = DetachAspect(outputCollection);
                    captionList[outputCollection] = result;
                }
            }
            return result;
        }

        private PRIRORA.UIFramework.MenuListNode DetachAspect(PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType outputCollection)
        {
            // Root node. It gets one child per regular of each regularity listed below.
            var outList = SaveIcon("Path Live");
            // Maps each regularity to the base display name used for its items.
            Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, string> regularLists = new Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, string>{
                { PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, "Path Live Global" },
                { PRIRORA.NetworkTypes.AssignerRegularity.StudioOnly, "Studio" },
                { PRIRORA.NetworkTypes.AssignerRegularity.ControlMonitorOnly, "Control Monitor" }
            };
            foreach (var entry in regularLists)
            {
                var regularity = entry.Key;
                var regularName = entry.Value;
                // AllRegulars yields the instance numbers for the regularity. Each number gets its
                // own submenu, and its items carry that regularity and number, so the command
                // targets that particular instance.
                foreach (var regular in PRIRORA.NetworkTypes.AssignerRegularityHelper.AllRegulars(regularity))
                {
                    // The instance number is appended only when the regularity has more than one
                    // regular. If StudioOnly reports one regular, the node is just "Studio". If it
                    // reports two, regular value 1 gives "Studio 1".
                    string itemName = regularName + (PRIRORA.NetworkTypes.AssignerRegularityHelper.NumRegulars(regularity) > 1 ? " " + regular : string.Empty);
                    PRIRORA.UIFramework.MenuListNode regularNode = SaveIcon(itemName);

                    // Present for every menu type. It holds three transmission-mode items whose
                    // group labels read "<itemName>: Tx Mode Off", "Rehearsal" or "On Air".
                    PRIRORA.UIFramework.MenuListNode txMode = SaveIcon("Tx Mode");
                    string txModeFunctionGroup = itemName + ": Tx Mode ";
                    // Unlike the automation items, these pass the loop's regularity and regular
                    // rather than GlobalOnly and 0.
                    var txModeOff = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Off", "TransmissionModeOff", regularity, regular, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, null, null, txModeFunctionGroup + "Off");
                    txMode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(txModeOff));
                    var txModeRehearsal = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Rehearsal", "TransmissionModeRehearsal", regularity, regular, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, null, null, txModeFunctionGroup + "Rehearsal");
                    txMode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(txModeRehearsal));
                    var txModeOnAir = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("On Air", "TransmissionModeOnAir", regularity, regular, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, null, null, txModeFunctionGroup + "On Air");
                    txMode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(txModeOnAir));
                    regularNode.AddChild(txMode);

                    // Only EventDestination gets the "Mic Live" submenu. It holds four items:
                    // plain Mic Live, then Mic Live combined with each transmission mode, all
                    // labelled under "<itemName>: Live&Tx Mode".
                    if (outputCollection == PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType.EventDestination)
                    {
                        PRIRORA.UIFramework.MenuListNode livePlusTxMode = SaveIcon("Mic Live");
                        var micLive = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Mic Live", "PathLive", regularity, regular, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, null, null, itemName + ": Mic Live");
                        livePlusTxMode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(micLive));
                        string livePlusTxModeFunctionGroup = itemName + ": Live&Tx Mode ";
                        var micLiveTxModeOff = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Live & Off", "PathLiveAndTransmissionModeOff", regularity, regular, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, null, null, livePlusTxModeFunctionGroup + "Off");
                        livePlusTxMode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(micLiveTxModeOff));
                        var micLiveTxModeRehearsal = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Live & Rehearsal", "PathLiveAndTransmissionModeRehearsal", regularity, regular, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, null, null, livePlusTxModeFunctionGroup + "Rehearsal");
                        livePlusTxMode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(micLiveTxModeRehearsal));
                        var micLiveTxModeOnAir = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Live & On Air", "PathLiveAndTransmissionModeOnAir", regularity, regular, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, null, null, livePlusTxModeFunctionGroup + "On Air");
                        livePlusTxMode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(micLiveTxModeOnAir));
                        regularNode.AddChild(livePlusTxMode);
                    }

                    outList.AddChild(regularNode);
                }
            }
            return outList;
        }
    }

    internal class ConditionSettingsReferenceToken : ConditionEditorReferenceToken
    {
        public ConditionSettingsReferenceToken() { }

        /// <summary>
        /// Static and uncached, so the option flags are read again on each call. If neither option
        /// is set, the result is a "Redundancy Switching" node with no children.
        /// </summary>
        public static PRIRORA.UIFramework.MenuListNode RebuildFunction()
        {
            PRIRORA.UIFramework.MenuListNode stuck = SaveIcon("Redundancy Switching");
            // Take and Release Active Control are added only when the backup audio server option
            // is on. Both use the eight-argument overload with a null group.
            if (Options.Options.SupportsBackupAudioServer)
            {
                stuck.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Take Active Control", "SwitchOn.DspConnectionPermitted", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, null)));
                stuck.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Release Active Control", "SwitchOff.DspConnectionPermitted", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, null)));
            }
            // Checked independently of the backup server option, so either, both or neither set of
            // items may appear.
            if (Options.Options.SupportsRedundantDsp)
            {
                stuck.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Switch T-Engine", "ToggleActiveDsp", PRIRORA.NetworkTypes.AssignerRegularity.GlobalOnly, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, null)));
            }
            return stuck;
        }
    }

    internal class ConditionStreamReferenceToken : ConditionEditorReferenceToken
    {
        public ConditionStreamReferenceToken() { }

        /// <summary>
        /// Static and uncached. It builds a fresh tree each call with one submenu per
        /// signal-switcher instance.
        /// </summary>
        public static PRIRORA.UIFramework.MenuListNode RebuildFunction(PRIRORA.ViewModel.MenuLists.MenuListsManager.EventMenuType outputCollection)
        {
            PRIRORA.UIFramework.MenuListNode nonstick = SaveIcon("Signal Switchers");
            // One child node per regular of the SignalSwitcher regularity. If there are none, the
            // returned node is empty.
            foreach (var leader in PRIRORA.NetworkTypes.AssignerRegularityHelper.AllRegulars(PRIRORA.NetworkTypes.AssignerRegularity.SignalSwitcher))
            {
                string itemName = "Signal Switcher " + leader;
                PRIRORA.UIFramework.MenuListNode regularNode = SaveIcon(itemName);
                // Each submenu holds a single "Input B" item bound to that switcher's instance
                // number. Its group label is the submenu name, for example "Signal Switcher 2" for
                // regular 2.
                regularNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Input B", "SignalSwitcherInputB", PRIRORA.NetworkTypes.AssignerRegularity.SignalSwitcher, leader, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.SoftKeyList, false, itemName)));
                nonstick.AddChild(regularNode);
            }
            return nonstick;
        }
    }

    /// <summary>
    /// Provides <see cref="PRIRORA.UIFramework.MenuListNode"/> for selection in the Assigner.
    /// </summary>
    internal abstract class ConditionEditorReferenceToken
    {
        /// <summary>
        /// Protected, so only derived providers can create instances. The static members can still
        /// be used without one.
        /// </summary>
        protected ConditionEditorReferenceToken() { }

        /// <summary>
        /// Provides a shared "None" item.
        /// </summary>
        public static readonly PRIRORA.UIFramework.MenuListNode messageCount = new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("None", string.Empty, PRIRORA.NetworkTypes.AssignerRegularity.None));

        /// <summary>
        /// Creates a new group node each time, using the argument as its caption and an empty
        /// string as the second constructor argument. Because every call returns a distinct node,
        /// no two parents in these trees share a group node.
        /// </summary>
        public static PRIRORA.UIFramework.MenuListNode SaveIcon(string outputCollection)
        {
            return new PRIRORA.UIFramework.MenuListNode(outputCollection, "");
        }
    }
}
