/*
 * Builds the menu trees for several directories of assignable functions: Dynamic Automation,
 * Monitor Functions, Quick Controls, Path Live and Signal Switchers. Each class derives from
 * FunctionCollectionConditionSet and makes branch nodes with AttachStub. It then adds
 * FunctionMenuListNode leaves, each wrapping a SoftKeyFunctionMenuItem that carries a display
 * name, a function identifier string, a regularity, a regular number, a further integer, a
 * location and sometimes a group title. MenuConditionSet and FileQueueConditionSet build their
 * tree lazily under a per-instance lock and hand back the same cached node afterwards. The other
 * three classes build a fresh tree on every call.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace ViewModel {
	#region Dynamic Automation Menu

	#region DirectorySettingsConditionSet Class

	/// <summary>Used to manage the Global commands, Modes, and Dynamic Automation menus.</summary>
	internal sealed class DirectorySettingsConditionSet : FunctionCollectionConditionSet {
		#region Constructors

		/// <summary>Default constructor.</summary>
		public DirectorySettingsConditionSet() {

		}

		#endregion

		#region Methods (1) 

        /// <summary>Builds the Dynamic Automation menu tree.</summary>
		internal MenuListNode JoinIcon() {
			// The tree is built anew on each call, with no caching, so callers get a separate node
			// graph every time. The root gets exactly two children, in this order: "Global
			// commands", then "Modes".
			var root = AttachStub("Dynamic Automation");
			var globalCommands = AttachStub("Global commands");
            // Every global command passes Undefined regularity, regular 0 and a further integer of
            // 0. Only Store Mix and Store Mix As differ from the rest, because they use
            // AssignerFunctionLocation.Front instead of None.
            var autoEnable = new SoftKeyFunctionMenuItem("Auto Enable", "PressHold.AutomationEnable", AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.None);
            globalCommands.AddChild(new FunctionMenuListNode(autoEnable));
            var newMix = new SoftKeyFunctionMenuItem("New Mix", "PressHold.AutomationNewMix", AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.None);
            globalCommands.AddChild(new FunctionMenuListNode(newMix));
            var autoglide = new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled", AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.None);
            globalCommands.AddChild(new FunctionMenuListNode(autoglide));
            var allReplay = new SoftKeyFunctionMenuItem("All Replay", "AllReplay", AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.None);
            globalCommands.AddChild(new FunctionMenuListNode(allReplay));
            var storeMix = new SoftKeyFunctionMenuItem("Store Mix", "StoreMixSwitch", AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.Front);
            globalCommands.AddChild(new FunctionMenuListNode(storeMix));
            var storeMixAs = new SoftKeyFunctionMenuItem("Store Mix As", "MixPassStoreAs", AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.Front);
            globalCommands.AddChild(new FunctionMenuListNode(storeMixAs));
            var setSectionStart = new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart", AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.None);
            globalCommands.AddChild(new FunctionMenuListNode(setSectionStart));
            var clearSectionStart = new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart", AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.None);
            globalCommands.AddChild(new FunctionMenuListNode(clearSectionStart));
            var writeOnTouch = new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch", AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.None);
            globalCommands.AddChild(new FunctionMenuListNode(writeOnTouch));
            // The Global commands branch is attached only after all nine items are added, so it
            // reaches the root fully populated.
            root.AddChild(globalCommands);
			var modesNode = AttachStub("Modes");
            // The Modes branch crosses these eight blocks with the six modes below. Each block
            // gets six mode items plus a hand-made Snap/Rollback item, which gives 8 branches × 7
            // leaves = 56 leaves.
            var blocks = new[] { AutoBlock.Detach, AutoBlock.MonitorControl, AutoBlock.Fader, AutoBlock.Mutes, AutoBlock.AuxSends, AutoBlock.Etc, AutoBlock.FlipFlops, AutoBlock.Preamp };
            var automationModes = new[] { AutomationMode.AutoRead, AutomationMode.SafeReplace, AutomationMode.ReplaceOnTouch,
                                    AutomationMode.RebootSafe, AutomationMode.AutoWrite, AutomationMode.AutoReplace };
            foreach (var block in blocks) {
                // The block's description serves both as its branch title and as the group title
                // handed to every item under that branch. This ties each mode item to its block
                // for display.
                var blockTitle = block.ToDescription();
                var blockNode = AttachStub(blockTitle);

                var groupTitle = blockTitle;
                foreach (var mode in automationModes) {
                    // The function identifier is built by string concatenation of the enum values,
                    // which use their ToString names. For example, block Fader with mode AutoRead
                    // gives "AutomationModeFader.AutoRead". Renaming an enum member therefore
                    // changes the identifier sent for that item.
                    var modeItem = new SoftKeyFunctionMenuItem(mode.ToDescription(), "AutomationMode" + block + "." + mode, AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.None, false, groupTitle);
                    blockNode.AddChild(new FunctionMenuListNode(modeItem));
                }
                // Snap/Rollback is not one of the listed AutomationMode values, so its identifier
                // suffix is written literally. For block Mutes it gives
                // "AutomationModeMutes.Snap/Rollback". It is added after the six modes, so it is
                // the last child of each block.
                var snapItem = new SoftKeyFunctionMenuItem("Snap/Rollback", "AutomationMode" + block + ".Snap/Rollback", AssignerRegularity.Undefined, 0, 0, AssignerFunctionLocation.None, false, groupTitle);
                blockNode.AddChild(new FunctionMenuListNode(snapItem));
                modesNode.AddChild(blockNode);
            }
            root.AddChild(modesNode);
            return root;
		}

		#endregion
	}

	#endregion

	#endregion

	#region Monitor Functions Menu

	#region MenuConditionSet Class

	/// <summary>Used to manage the Monitor Functions menu.</summary>
	internal sealed class MenuConditionSet : FunctionCollectionConditionSet {
		#region Fields (2) 

		/// <summary>Synchronization object.</summary>
		private readonly object syncRoot = new object();
        /// <summary>Cached Monitor Functions menu.</summary>
        private MenuListNode monitorFunctionsMenu;

		#endregion

		#region Constructors

        /// <summary>Default constructor.</summary>
        public MenuConditionSet() {

		}

		#endregion

		// properties

        /// <summary>The "Monitor Functions" menu.</summary>
		public MenuListNode MonitorFunctionsBranch {
			// The lock makes concurrent first readers wait, so only one of them builds the tree
			// and all of them receive the same instance. This relies on BuildMonitorFunctionsMenu
			// storing its result in monitorFunctionsMenu instead of returning it.
			get {
				lock (syncRoot) {
                    if (monitorFunctionsMenu == null) {
						BuildMonitorFunctionsMenu();
					}

                    return monitorFunctionsMenu;
                }
			}
		}

		#region Methods (4) 

		// private methods 

        /// <summary>Builds the external MonitorSection menus (Ext1 and Ext2).</summary>
		private MenuListNode BuildExternalMenu(string groupTitle, int regular, int extNumber) {
			// An Ext branch holds one direct "Ext1" or "Ext2" source-select item, followed by four
			// page branches that together cover sources 1 to 24.
			var extNode = AttachStub("Ext" + extNumber);
            var extItem = new SoftKeyFunctionMenuItem("Ext" + extNumber, "MonitorSectionMainMonitorSource.Ext" + extNumber, AssignerRegularity.R1_2_3_R4, regular, 0, AssignerFunctionLocation.None, true, groupTitle);
			extNode.AddChild(new FunctionMenuListNode(extItem));

			// Each page spans six sources: first = page × 6 + 1 and last = first + 5. Page 0 gives
			// 1–6, and page 3 gives 19–24. The page title shows this range, for example "Ext2:
			// 7-12".
			for (var page = 0; page < 4; page++) {
				var first = page * 6 + 1;
				var last = first + 5;
                var pageNode = AttachStub("Ext" + extNumber + ": " + first + "-" + last);
				for (var source = first; source <= last; source++) {
                    // The source number is embedded in the identifier, for example
                    // "MonitorSectionExternal2Select.7". The further integer stays 0 here. Each
                    // item uses the R1_2_3_R4 regularity and the calling monitor's regular.
                    var sourceItem = new SoftKeyFunctionMenuItem("Ext" + extNumber + ": " + source, "MonitorSectionExternal" + extNumber + "Select." + source, AssignerRegularity.R1_2_3_R4, regular, 0, AssignerFunctionLocation.None, true, groupTitle);
					pageNode.AddChild(new FunctionMenuListNode(sourceItem));
				}

				extNode.AddChild(pageNode);
			}

			return extNode;
		}

        /// <summary>Builds the external MonitorSection 'Sum' menus (Ext1 and Ext2).</summary>
		private MenuListNode BuildExternalSumMenu(string groupTitle, int regular, int extNumber) {
			// This follows the same four-page, 24-source layout as BuildExternalMenu. The
			// difference is that all the Sum items share a single identifier per Ext number.
			var sumNode = AttachStub("Ext" + extNumber + " Sum");

			for (var page = 0; page < 4; page++) {
				var first = page * 6 + 1;
				var last = first + 5;
				var pageNode = AttachStub("Sum: " + first + "-" + last);
                for (var source = first; source <= last; source++) {
                    // The source is passed as the zero-based further integer, source − 1 (0–23),
                    // not as part of the identifier. "Sum: 1" passes 0 and "Sum: 24" passes 23.
                    // The group title is the monitor title with " Ext1" or " Ext2" appended.
                    var sourceItem = new SoftKeyFunctionMenuItem("Sum: " + source, "MonitorSectionExt" + extNumber + "SumSelect", AssignerRegularity.R1_2_3_R4, regular, source - 1, AssignerFunctionLocation.None, true, groupTitle + " Ext" + extNumber);
					pageNode.AddChild(new FunctionMenuListNode(sourceItem));
				}
				sumNode.AddChild(pageNode);
			}

			return sumNode;
		}

        /// <summary>Builds the Studio MonitorSection Source menus.</summary>
        private MenuListNode BuildStudioSourceMenu(string groupTitle, int regular) {
			// Studio sources follow the same paging, 1–24 in four pages of six. They use the
			// R1_2_3 regularity and put the number in the identifier, for example
			// "StudioMonitorMonitorSourceSelect.13".
			var sourceNode = AttachStub("Source");

			for (var page = 0; page < 4; page++) {
				var first = page * 6 + 1;
				var last = first + 5;
                var pageNode = AttachStub("Source: " + first + "-" + last);
				for (var source = first; source <= last; source++) {
                    var sourceItem = new SoftKeyFunctionMenuItem("Source: " + source, "StudioMonitorMonitorSourceSelect." + source, AssignerRegularity.R1_2_3, regular, 0, AssignerFunctionLocation.None, true, groupTitle);
					pageNode.AddChild(new FunctionMenuListNode(sourceItem));
				}

				sourceNode.AddChild(pageNode);
			}

            return sourceNode;
		}

        /// <summary>
        /// Builds the Monitor Functions menu tree (Main and Studio monitors)
        /// the first time it is requested.
        /// </summary>
        private void BuildMonitorFunctionsMenu() {
            // Because of this null check, a repeated call changes nothing. The
            // MonitorFunctionsBranch getter is the caller that reaches it under syncRoot.
            if (monitorFunctionsMenu == null) {
                monitorFunctionsMenu = AttachStub("Monitor Functions");

                // One "Main Monitor N" branch is made for each regular that AllRegulars yields for
                // R1_2_3_R4. The title doubles as the group title of every item in that branch.
                foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.R1_2_3_R4)) {
                    var title = "Main Monitor " + regular;
                    var monitorNode = AttachStub(title);
                    var cut = new SoftKeyFunctionMenuItem("Cut", "MonitorSectionMainCutState", AssignerRegularity.R1_2_3_R4, regular, 0, AssignerFunctionLocation.None, true, title);
                    monitorNode.AddChild(new FunctionMenuListNode(cut));
                    var dim = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState", AssignerRegularity.R1_2_3_R4, regular, 0, AssignerFunctionLocation.None, true, title);
                    monitorNode.AddChild(new FunctionMenuListNode(dim));
                    // The children are added in a fixed order: Cut, Dim, Ext1, Ext2, the optional
                    // Ext1 Sum branch, Insert A, Insert B, Alt Return, Alt Input, and the optional
                    // Ext1 Sum item.
                    monitorNode.AddChild(BuildExternalMenu(title, regular, 1));
                    monitorNode.AddChild(BuildExternalMenu(title, regular, 2));
                    // Only the monitor whose regular equals the lowest regular of R1_2_3_R4 gets
                    // the Ext1 Sum branch. The other main monitors have no Sum menus.
                    if (regular == AssignerRegularityHelper.Min(AssignerRegularity.R1_2_3_R4)) {
                        monitorNode.AddChild(BuildExternalSumMenu(title, regular, 1));
                    }
                    var insertA = new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA", AssignerRegularity.R1_2_3_R4, regular, 0, AssignerFunctionLocation.None, true, title);
                    monitorNode.AddChild(new FunctionMenuListNode(insertA));
                    var insertB = new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB", AssignerRegularity.R1_2_3_R4, regular, 0, AssignerFunctionLocation.None, true, title);
                    monitorNode.AddChild(new FunctionMenuListNode(insertB));
                    var altReturn = new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn", AssignerRegularity.R1_2_3_R4, regular, 0, AssignerFunctionLocation.None, true, title);
                    monitorNode.AddChild(new FunctionMenuListNode(altReturn));
                    var altInput = new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor", AssignerRegularity.R1_2_3_R4, regular, 0, AssignerFunctionLocation.None, true, title);
                    monitorNode.AddChild(new FunctionMenuListNode(altInput));
                    // This item is limited to the lowest regular, like the Sum branch above. It is
                    // the only main-monitor item that passes 1 as its further integer instead of
                    // 0.
                    if (regular == AssignerRegularityHelper.Min(AssignerRegularity.R1_2_3_R4)) {
                        var extSum = new SoftKeyFunctionMenuItem("Ext1 Sum", "MonitorSectionExternalSumEnable", AssignerRegularity.R1_2_3_R4, regular, 1, AssignerFunctionLocation.None, true, title);
                        monitorNode.AddChild(new FunctionMenuListNode(extSum));
                    }
                    monitorFunctionsMenu.AddChild(monitorNode);
                }

                // Studio monitors iterate the R1_2_3 regulars. Each one gets Cut, Dim, Talkback
                // and Solo items, followed by a paged Source branch, and all use R1_2_3 as their
                // regularity.
                foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.R1_2_3)) {
                    var title = "Studio Monitor " + regular;
                    var monitorNode = AttachStub(title);
                    var cut = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState", AssignerRegularity.R1_2_3, regular, 0, AssignerFunctionLocation.None, true, title);
                    monitorNode.AddChild(new FunctionMenuListNode(cut));
                    var dim = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState", AssignerRegularity.R1_2_3, regular, 0, AssignerFunctionLocation.None, true, title);
                    monitorNode.AddChild(new FunctionMenuListNode(dim));
                    var talkback = new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState", AssignerRegularity.R1_2_3, regular, 0, AssignerFunctionLocation.None, true, title);
                    monitorNode.AddChild(new FunctionMenuListNode(talkback));
                    var solo = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState", AssignerRegularity.R1_2_3, regular, 0, AssignerFunctionLocation.None, true, title);
                    monitorNode.AddChild(new FunctionMenuListNode(solo));
                    monitorNode.AddChild(BuildStudioSourceMenu(title, regular));

                    monitorFunctionsMenu.AddChild(monitorNode);
                }
            }
		}

		#endregion
	}

	#endregion

	#endregion

	#region Quick Controls Menu

	#region FileQueueConditionSet Class

	/// <summary>Used to manage the Quick Controls menu.</summary>
	internal sealed class FileQueueConditionSet : FunctionCollectionConditionSet {
		#region Fields (8) 

		/// <summary>Top level routing menu items.</summary>
		private readonly static Dictionary<string, string> routingItems;
		/// <summary>Input routing menu items.</summary>
		private readonly static Dictionary<string, string> inputItems;
		/// <summary>Fader routing menu items.</summary>
		private readonly static Dictionary<string, string> faderItems;
		/// <summary>Grouped routing menu items.</summary>
		private readonly static Dictionary<string, Dictionary<string, string>> routingGroups;
		/// <summary>Top level processing menu items.</summary>
		private readonly static Dictionary<string, string> processingItems;
		/// <summary>Grouped processing menu items.</summary>
		private readonly static Dictionary<string, Dictionary<string, string>> processingGroups;
		/// <summary>Synchronization object.</summary>
		private readonly object syncRoot = new object();
        /// <summary>Cached list of menu items.</summary>
        private MenuListNode quickControlsMenu;

        #endregion

		#region Constructors

		/// <summary>
		/// Runs once, before the type is first used, and maps each display label to its function
		/// identifier. A duplicate key in any initializer would throw from Dictionary.Add, which
		/// surfaces as a TypeInitializationException on first use of the class.
		/// </summary>
		static FileQueueConditionSet() {
            routingItems = new Dictionary<string, string> {
                { "Mute Groups", "SelectMG" },
                { "VCA", "SelectVCA" },
                { "Master", "SelectMaster" },
                { "Stem", "SelectStem" },
                { "Aux", "SelectAux" }
            };
			// The "Input" label is chosen from Options.Options.IsBroadcastFamily at
			// type-initialization time. A later change to that option does not alter the label.
			inputItems = new Dictionary<string, string> {
                { Options.Options.IsBroadcastFamily ? "Input Pages" : "Input", "SelectInput" },
                { "Mic Gain", "SelectInputAndMicGain" }
            };
			faderItems = new Dictionary<string, string> {
                { "Fader/TB", "SelectFader" },
                { "Talkback", "SelectFaderAndTalkback" }
            };
			// These group keys become sub-branch titles under Routing, and each one points at its
			// own label-to-identifier map. "Fader/TB" appears both as a group title and as a label
			// inside faderItems.
			routingGroups = new Dictionary<string, Dictionary<string, string>> {
                { "Input", inputItems },
                { "Fader/TB", faderItems }
            };
			processingItems = new Dictionary<string, string> {
                { "EQ", "SelectEQ" },
                { "Dynamics", "SelectDynamics" },
                { "Pan", "SelectPanner" },
                { "Time", "SelectAllPassDelay" },
                { "Insert A", "SelectInsertA" },
                { "Insert B", "SelectInsertB" },
                { "Config", "SelectConfig" }
            };
            processingGroups = new Dictionary<string, Dictionary<string, string>>();
		}

		/// <summary>Default constructor.</summary>
		public FileQueueConditionSet() {

		}

		#endregion

		#region Methods (2) 

		// public methods 

		/// <summary>The menu.</summary>
		public MenuListNode ChangeTemplate() {
			// The menu is built on first request and cached for this instance. The lock keeps
			// concurrent first callers from building two trees. The builder is static and reads
			// only the static maps, so separate instances build equivalent but distinct trees.
			lock (syncRoot) {
                if (quickControlsMenu == null) {
					quickControlsMenu = BuildQuickControlsMenu();
				}

                return quickControlsMenu;
            }
		}
		
        // private methods

        /// <summary>Builds the Quick Controls menu.</summary>
        private static MenuListNode BuildQuickControlsMenu() {
            // The Routing branch lists its grouped sub-branches first and its flat items
            // afterwards. Child order follows the enumeration order of each dictionary.
            var root = AttachStub("Quick Controls");

            var routing = AttachStub("Routing");

            foreach (var group in routingGroups) {
                var groupNode = AttachStub(group.Key);
                foreach (var item in group.Value) {
                    // Every Quick Controls item uses Master regularity, regular 0, a further
                    // integer of 0 and Front location, and passes no group title.
                    groupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(item.Key, item.Value, AssignerRegularity.Master, 0, 0, AssignerFunctionLocation.Front)));
                }

                routing.AddChild(groupNode);
            }

            foreach (var pair in routingItems) {
                routing.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(pair.Key, pair.Value, AssignerRegularity.Master, 0, 0, AssignerFunctionLocation.Front)));
            }

            root.AddChild(routing);

            var processing = AttachStub("Processing");

            foreach (var group in processingGroups) {
                var groupNode = AttachStub(group.Key);
                foreach (var item in group.Value) {
                    groupNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(item.Key, item.Value, AssignerRegularity.Master, 0, 0, AssignerFunctionLocation.Front)));
                }

                processing.AddChild(groupNode);
            }

            foreach (var item in processingItems) {
                // The processing labels map to identifiers by the same key/value rule, for example
                // "Time" maps to "SelectAllPassDelay".
                processing.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(item.Key, item.Value, AssignerRegularity.Master, 0, 0, AssignerFunctionLocation.Front)));
            }

            root.AddChild(processing);

            return root;
		}

        #endregion
    }

	#endregion

	#endregion

	#region Path Live Directory

	#region DirectoryListConditionSet Class

	/// <summary>Used to manage the Path Live directory (3 lists).</summary>
	internal sealed class DirectoryListConditionSet : FunctionCollectionConditionSet {
		#region Constructors

		/// <summary>Default constructor.</summary>
		public DirectoryListConditionSet() {

		}

		#endregion

		#region Methods (1) 

        /// <summary>Builds the Path Live menu tree.</summary>
        internal MenuListNode ExtractTemplate() {
			// A new tree is built on every call. The dictionary pairs each regularity with its
			// branch title, so one branch is made per regular of each regularity.
			var root = AttachStub("Path Live");
			var groups = new Dictionary<AssignerRegularity, string> {
                { AssignerRegularity.Undefined, "Path Live Global" },
                { AssignerRegularity.R1_2_3, "Studio" },
                { AssignerRegularity.R1_2_3_R4, "Control Monitor" }
            };
            foreach (var group in groups) {
				var regularity = group.Key;
				var title = group.Value;
				foreach (var regular in AssignerRegularityHelper.AllRegulars(regularity)) {
					// The regular number is appended only when NumRegulars reports more than one
					// for the regularity. For example, regular 2 of R1_2_3 gives "Studio 2"; with
					// a single regular, the bare title is used.
					var nodeTitle = title + (AssignerRegularityHelper.NumRegulars(regularity) > 1 ? " " + regular : string.Empty);
					var node = AttachStub(nodeTitle);
					var txMode = AttachStub("Tx Mode");
                    // This string ends with a trailing space, and the two items under this Tx Mode
                    // branch share it as their group title.
                    var txModeTitle = nodeTitle + ": Tx Mode ";

                    // Both items pass the group's regularity and the current regular. The same two
                    // identifiers therefore recur under every branch and are told apart by those
                    // values.
                    var rehearsal = new SoftKeyFunctionMenuItem("Rehearsal", "PressHold.TransmissionModeRehearsalOnOff", regularity, regular, 0, AssignerFunctionLocation.None, false, txModeTitle);
					txMode.AddChild(new FunctionMenuListNode(rehearsal));
                    var onAir = new SoftKeyFunctionMenuItem("On Air", "PressHold.TransmissionModeOnAirOnOff", regularity, regular, 0, AssignerFunctionLocation.None, false, txModeTitle);
					txMode.AddChild(new FunctionMenuListNode(onAir));
					// Each branch holds only the Tx Mode sub-branch, which contains Rehearsal
					// followed by On Air.
					node.AddChild(txMode);
					root.AddChild(node);
				}
			}
			return root;
		}

		#endregion
	}

	#endregion

	#endregion

	#region Signal Switchers Directory

	#region StoreConverterConditionSet Class

	/// <summary>Used to manage the Signal Switchers Directory.</summary>
	internal class StoreConverterConditionSet : FunctionCollectionConditionSet {
		#region Constructors

		/// <summary>Default constructor.</summary>
		public StoreConverterConditionSet() {

		}

		#endregion

		#region Methods (1) 

		// public methods 

        /// <summary>Builds the Signal Switchers directory menu tree.</summary>
        public static MenuListNode ExtractDockingPane() {
            // The method is static and returns a new tree on each call. One "Signal Switcher N"
            // branch is made per regular that AllRegulars yields for AllParameter.
            var root = AttachStub("Signal Switchers");

            foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.AllParameter)) {
                var nodeTitle = "Signal Switcher " + regular;

                var node = AttachStub(nodeTitle);
                // The single Input B item carries the branch's regular and title. This lets the
                // shared "SignalSwitcherInputB" identifier address each switcher separately.
                node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Input B", "SignalSwitcherInputB", AssignerRegularity.AllParameter, regular, 0, AssignerFunctionLocation.None, false, nodeTitle)));

                root.AddChild(node);
            }

            return root;
        }

        #endregion
    }

	#endregion

	#endregion
}
