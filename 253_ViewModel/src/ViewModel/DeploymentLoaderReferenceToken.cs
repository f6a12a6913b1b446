/*
 * Builds a menu tree of assignable soft-key functions the first time it is asked for, then hands
 * back the same tree on every later read. The DawControlBranch getter takes a lock and calls
 * GenerateDirectory only while the cached root is still null, then returns that cached root.
 * GenerateDirectory creates one subtree for each number that AssignerRegularityHelper.AllRegulars
 * yields for the MGB regularity, followed by one extra subtree for the Master regularity. ListIcon
 * and CopyRegistry each append a fixed group of items to whatever parent node they are given, so
 * both kinds of subtree reuse those two groups.
 */
using PRIRORA.DanteStageBoxGUI.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using static PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
	/// <summary>
	/// The only state is the cached root in keywordsList, guarded by the private lock object
	/// idCollection; everything else is built on demand from fixed tables of labels and function
	/// identifiers.
	/// </summary>
	internal class DeploymentLoaderReferenceToken : ConditionEditorReferenceToken
	{
		#region Constructors
		/// <summary>
		/// Does no work: the tree is not built until DawControlBranch is first read, so creating an
		/// instance costs nothing, and callers who never read the property never build the tree.
		/// </summary>
		public DeploymentLoaderReferenceToken ()
		{

		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Every read returns the same root node reference once it exists, so all callers share one
		/// tree rather than getting separate copies.
		/// </summary>
		public MenuListNode DawControlBranch { get {
				// Holding the lock makes the null check and the build a single step; without it
				// two threads could both see null, both build a tree, and one assignment would
				// overwrite the other while a caller held the discarded tree.
				lock (idCollection) {
					// Null means "not built yet"; this is the only place that triggers a build, so
					// GenerateDirectory runs at most once per instance unless keywordsList is
					// reset elsewhere in this class.
					if (null == keywordsList) {
						GenerateDirectory ();
					}

					return keywordsList;
				}
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Called only from the DawControlBranch getter while the lock is held, so it never runs
		/// concurrently with itself for one instance.
		/// </summary>
		private void GenerateDirectory ()
		{
			// The root must be assigned before the loop, because every iteration appends its
			// finished node to keywordsList and the master subtree is appended after the loop.
			keywordsList = SaveIcon ("DAW");

			#region Channel Strip Submenus
			// One iteration per number yielded for the MGB regularity; if the helper yields no
			// numbers, the root ends up with only the Master DAW child added after the loop.
			foreach (int dawNumber in AssignerRegularityHelper.AllRegulars (AssignerRegularity.MGB)) {
				// For example, dawNumber 3 gives "DAW 3", which becomes the label of this
				// subtree's node and is also passed as the last argument of every item built in
				// this iteration, so each item carries the label of the subtree it sits in.
				string dawValue = "DAW " + dawNumber;
				// The three container nodes are created up front; stripMasterSwitches collects
				// five groups before it is attached to dawNode further down.
				MenuListNode dawNode = SaveIcon (dawValue);
				MenuListNode stripMasterSwitches = SaveIcon ("Strip Master Switches");
				MenuListNode selectAssign = SaveIcon ("Select - Assign");

				#region Fader Functions
				// Each item pairs display text with a function identifier, here "Send A" with
				// "SendA". Every other argument is the same for all items in this iteration: MGB,
				// the current dawNumber, 0, Inline, false and the dawValue label.
				selectAssign.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Send A", "SendA", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				selectAssign.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Send B", "SendB", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				selectAssign.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Send C", "SendC", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				selectAssign.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Send D", "SendD", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				selectAssign.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Send E", "SendE", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				selectAssign.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Pan", "Pan", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				selectAssign.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Mute", "Mute", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				selectAssign.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Flip", "Flip", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				#endregion
				// selectAssign is attached only after all eight of its items have been added.
				stripMasterSwitches.AddChild (selectAssign);

				#region Global Switches
				MenuListNode globalSwitches = SaveIcon ("Global");
				// The display text "Suspend" appears here with AutoSuspend and again under
				// Status/Group with GroupSuspend, so only the identifier tells these two items
				// apart.
				globalSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Suspend", "AutoSuspend", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				globalSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Rec/Rdy All", "AllRecord", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));

				stripMasterSwitches.AddChild (globalSwitches);

				#endregion

				#region Miscellaneous Switches


				// The Misc group holds just one item, Default.
				MenuListNode miscSwitches = SaveIcon ("Misc");
				miscSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Default", "Default", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));

				stripMasterSwitches.AddChild (miscSwitches);
				#endregion

				#region Fader Bank Switch Functions
				// Bank and channel stepping share this one group, with the down item placed before
				// the up item in each pair.
				MenuListNode faderBanksSwitches = SaveIcon ("Fader Banks");
				faderBanksSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Bank Down", "BankDown", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				faderBanksSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Bank Up", "BankUp", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				faderBanksSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Channel Down", "ChanDown", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				faderBanksSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Channel Up", "ChanUp", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));

				stripMasterSwitches.AddChild (faderBanksSwitches);
				#endregion

				#region Window Switch Functions
				// Window switches are the fifth and last group placed under stripMasterSwitches.
				MenuListNode windowSwitches = SaveIcon ("Window");
				windowSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Transport", "TransportWindow", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				windowSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Edit", "EditWindow", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				windowSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Mix", "MixWindow", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				windowSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Alt", "AltWindow", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				windowSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Mem-Loc", "MemWindow", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));

				stripMasterSwitches.AddChild (windowSwitches);
				#endregion
				// The strip switches are attached before the master section is attached lower
				// down, and the nested-functions group is added after both, so the calls give
				// dawNode its three children in that order.
				dawNode.AddChild (stripMasterSwitches);

				#endregion

				#region Master Section Submenus
				// The master section for each number gets seven groups, while the one built after
				// the loop gets only the transport group.
				MenuListNode masterSection = SaveIcon ("Master Section");

				#region Keyboard Shortcuts
				MenuListNode keyboardShortcutsSwitches = SaveIcon ("Keyboard Shortcuts");
				keyboardShortcutsSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Undo", "EdUndo", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				keyboardShortcutsSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Save", "EdSave", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				keyboardShortcutsSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Shift/Add", "EdShift", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				keyboardShortcutsSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Option/All", "EdOption", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				keyboardShortcutsSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Ctrl/Clutch", "EdControl", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				keyboardShortcutsSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("CMD/Alt/Fine", "EdAlt", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));

				masterSection.AddChild (keyboardShortcutsSwitches);
				#endregion

				#region Function Keys
				MenuListNode functionKeys = SaveIcon ("Function Keys");
				functionKeys.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("F1", "F1", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				// Only two function keys are offered here, and the item shown as "F8/ESC" uses the
				// identifier F8.
				functionKeys.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("F8/ESC", "F8", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));

				masterSection.AddChild (functionKeys);
				#endregion

				#region Auto Modes
				MenuListNode autoModesSwitches = SaveIcon ("Auto Mode");
				autoModesSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Read", "AutoRead", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				autoModesSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Latch", "AutoLatch", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				autoModesSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Trim", "AutoTrim", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				autoModesSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Touch", "AutoTouch", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				autoModesSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Write", "AutoWrite", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				autoModesSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Off", "AutoOff", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));

				masterSection.AddChild (autoModesSwitches);
				#endregion


				#region Status Group
				MenuListNode statusGroup = SaveIcon ("Status/Group");
				statusGroup.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Auto", "AutoStatus", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				statusGroup.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Group", "GroupStatus", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				statusGroup.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Suspend", "GroupSuspend", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				masterSection.AddChild (statusGroup);
				#endregion
				#region Transport
				// ListIcon adds the twelve transport items as a group, tagged with MGB, this
				// dawNumber and this iteration's label, between Status/Group and Automation Write
				// Enable.
				ListIcon(masterSection, AssignerRegularity.MGB, dawNumber, dawValue);
				#endregion
				#region Automation Write Enable
				MenuListNode automationWriteEnable = SaveIcon ("Automation Write Enable");
				automationWriteEnable.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("AE Plugin", "AutoEnablePlugin", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				automationWriteEnable.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("AE Vol", "AutoEnableFader", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				automationWriteEnable.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("AE S Vol", "AutoEnableSend", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				automationWriteEnable.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("AE Pan", "AutoEnablePan", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				automationWriteEnable.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("AE Mute", "AutoEnableMute", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				automationWriteEnable.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("AE S Mute", "AutoEnableSendMute", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));

				masterSection.AddChild (automationWriteEnable);
				#endregion

				#region Keypad
				// Keypad is the last group in this master section, offering only plus and minus.
				MenuListNode keypad = SaveIcon ("Keypad");
				keypad.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("+", "KeypadPlus", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));
				keypad.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("-", "KeypadMinus", AssignerRegularity.MGB, dawNumber, 0, AssignerFunctionLocation.Inline, false, dawValue)));

				masterSection.AddChild (keypad);
				#endregion

				dawNode.AddChild (masterSection);

				#endregion

				#region Copy Masters

				// The nested-functions group is attached directly under dawNode, not inside the
				// master section.
				CopyRegistry (dawNode, AssignerRegularity.MGB, dawNumber, dawValue);

				#endregion
				// The DAW node is appended to the root only after its whole subtree is filled in.
				keywordsList.AddChild (dawNode);
			}

			#region Master Submenus
			// Built once after the loop. It uses the Master regularity, the number 0 and the fixed
			// label "DAW" in place of a per-number value.
			MenuListNode masterNode = SaveIcon ("Master DAW");

			#region Master Section Submenus
			MenuListNode masterSection = SaveIcon ("Master Section");


			#region Transport Switches
			// The only group under this master section is the transport group.
			ListIcon(masterSection, AssignerRegularity.Master, 0, "DAW");
			#endregion

			masterNode.AddChild (masterSection);

			#endregion

			#region Copy Masters


			// The same three nested functions as in each numbered subtree, tagged here with Master
			// and 0.
			CopyRegistry (masterNode, AssignerRegularity.Master, 0, "DAW");
			#endregion

			// Master DAW is appended last, so it follows every per-number node among the root's
			// children.
			keywordsList.AddChild (masterNode);

			#endregion
		}

		/// <summary>
		/// Appends a Transport Keys group of twelve items to outputCollection. childWrapper,
		/// previousLine and logCollection are passed unchanged into every item. It is called once
		/// per DAW number with MGB and that number, and once with Master, 0 and "DAW".
		/// </summary>
		private void ListIcon(MenuListNode outputCollection, AssignerRegularity childWrapper, int previousLine, string logCollection) {
			MenuListNode transportSwitches = SaveIcon ("Transport Keys");
			transportSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("RTZ", "Rtz", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));
			transportSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("END", "End", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));
			transportSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("On-Line", "Online", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));
			transportSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Loop", "Loop", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));
			transportSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Quick Punch", "QuickPunch", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));
			transportSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Rewind", "Rw", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));
			transportSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Fast Forward", "Fw", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));
			transportSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Stop", "Stop", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));
			transportSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Play", "Play", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));
			transportSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Rec", "Rec", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));
			transportSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("<", "NudgeDown", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));
			transportSwitches.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem (">", "NudgeUp", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));

			// The group is attached only after all twelve items have been added to it.
			outputCollection.AddChild (transportSwitches);
		}

		/// <summary>
		/// Appends a three-item group (Prev, Next and Goto Marker 1) to outputCollection, passing
		/// the regularity, number and label arguments unchanged into each item, just as ListIcon
		/// does.
		/// </summary>
		private void CopyRegistry (MenuListNode outputCollection, AssignerRegularity childWrapper, int previousLine, string logCollection) {
			#region Nested Functions
			MenuListNode copyNested = SaveIcon ("PRIRORA Nested Functions");
			copyNested.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Prev", "Prev", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));
			copyNested.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Next", "Next", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));

			copyNested.AddChild (new FunctionMenuListNode (new SoftKeyFunctionMenuItem ("Goto Marker 1", "GotoMarker1", childWrapper, previousLine, 0, AssignerFunctionLocation.Inline, false, logCollection)));

			outputCollection.AddChild (copyNested);
			#endregion
		}
		#endregion

		/// <summary>
		/// Because this lock object is private and readonly, no code outside the class can take the
		/// lock, and it cannot be swapped for a different object after construction.
		/// </summary>
		private readonly object idCollection = new object ();

		/// <summary>
		/// Holds null until DawControlBranch is first read and the root node after that; it is
		/// assigned only in GenerateDirectory.
		/// </summary>
		private MenuListNode keywordsList;
	}
}
