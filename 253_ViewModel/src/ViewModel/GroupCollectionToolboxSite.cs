/*
 * Builds, on first request, a menu tree of DAW soft-key functions for the toolbox and returns that
 * same tree on later requests. DawControlBranch is the only entry point. Under a lock it calls
 * BuildDawBranch once, which creates a "DAW n" node for every MultipleDaw regular returned by
 * AssignerRegularityHelper and then appends a single "Master DAW" node. Grouping nodes come from
 * the inherited ToggleDomain, and each leaf is a FunctionMenuListNode wrapping a
 * SoftKeyFunctionMenuItem. AddTransportKeys and AddNestedFunctions build the groups that the
 * per-DAW nodes and the Master DAW node share, taking the regularity, index and category as
 * parameters.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
	/// <summary>
	/// Provides dynamic tree view of DAW functions by console group and item
	/// Subclassed off the DeviceTableToolboxSite to use the existing helper functions
	/// </summary>
	class GroupCollectionToolboxSite : DeviceTableToolboxSite
	{

		/// <summary>
		/// Root of the cached tree. It is null until DawControlBranch is first read, is then set by
		/// BuildDawBranch, and is never cleared here, so the tree is built at most once per
		/// instance.
		/// </summary>
		private MenuListNode dawBranch;
		/// <summary>
		/// Private lock object guarding both the null check and the build. Two threads reading
		/// DawControlBranch at once cannot both build a tree, and neither can see one whose
		/// children are still being added.
		/// </summary>
		private readonly object branchLock = new object();

		/// <summary>
		/// Does nothing beyond running the base constructor; no tree is built until
		/// DawControlBranch is read.
		/// </summary>
		public GroupCollectionToolboxSite() {}
		
		/// <summary>
		/// Lazily built root node. Every read after the first returns the same instance, so any
		/// change a caller makes to it is seen by all later callers.
		/// </summary>
		public MenuListNode DawControlBranch
		{
			get
			{
				// The lock also covers the return, so a reader waits until BuildDawBranch has
				// finished attaching every child.
				lock( branchLock )
				{
					if ( dawBranch == null )
					{
						BuildDawBranch();
					}
					return dawBranch;
				}
			}
		}

		/// <summary>
		/// Assigns dawBranch first and then attaches children to it. It must only run under
		/// branchLock from DawControlBranch, because a direct call would replace the cached root
		/// and leave readers with a tree that is still being filled.
		/// </summary>
		private void BuildDawBranch ()
		{
			//start the branch
			dawBranch = ToggleDomain( "DAW" );

			//do for all 'DAW x'
			var daws = AssignerRegularityHelper.AllRegulars( AssignerRegularity.MultipleDaw );
			// Creates one "DAW n" node per regular, in the order AllRegulars returns them; if it
			// returns none, the root holds only the Master DAW node.
			foreach (var d in daws)
			{
				// For a regular of 1 this gives "DAW 1". The same string is passed as the category
				// of every leaf under this node, while d itself is passed as the index.
				var dawName = "DAW " + d;
				//start the DAW branch
				var dawNode = ToggleDomain(dawName);

				//Strip Masters
				var stripMasters = ToggleDomain( "Strip Master Switches" );

				//Select - Assign
				var selectAssign = ToggleDomain( "Select - Assign" );
				// Each leaf takes the shown label, then the key the label maps to, then the
				// MultipleDaw regularity and this DAW's index d. The remaining arguments are the
				// same for every leaf in this file.
				selectAssign.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Send A"   , "SendA"   , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				selectAssign.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Send B"   , "SendB"   , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				selectAssign.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Send C"   , "SendC"   , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				selectAssign.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Send D"   , "SendD"   , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				selectAssign.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Send E"   , "SendE"   , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				selectAssign.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Pan"      , "Pan"      , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				selectAssign.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Mute"     , "Mute"     , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				selectAssign.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Flip"     , "Flip"      , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				// Select - Assign is attached to Strip Master Switches only after its eight leaves
				// are added; every group below follows the same fill-then-attach order.
				stripMasters.AddChild( selectAssign );

				//Global
				var global = ToggleDomain( "Global" );
				// This "Suspend" passes "AutoSuspend", while the "Suspend" under Status/Group
				// passes "GroupSuspend", so the two leaves share a label but not a key.
				global.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Suspend"           , "AutoSuspend"       , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				// The label shown is "Rec/Rdy All" but the key passed is "AllRecord"; editing a
				// label leaves the second argument unchanged.
				global.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Rec/Rdy All"      , "AllRecord"         , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				stripMasters.AddChild( global );

				//Misc
				var misc = ToggleDomain( "Misc" );
				misc.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Default", "Default" , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				stripMasters.AddChild( misc );

				//Fader Banks
				var faderBanks = ToggleDomain( "Fader Banks" );
				faderBanks.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Bank Down"    , "BankDown"    , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				faderBanks.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Bank Up"      , "BankUp"      , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				faderBanks.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Channel Down" , "ChanDown"    , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				faderBanks.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Channel Up"   , "ChanUp"      , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				stripMasters.AddChild( faderBanks );

				//Window
				var window = ToggleDomain( "Window" );
				window.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Transport" , "TransportWindow" , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront,false, dawName )));
				window.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Edit"      , "EditWindow"      , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront,false,  dawName )));
				window.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Mix"       , "MixWindow"       , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront,false, dawName )));
				window.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Alt"       , "AltWindow"       , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				window.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Mem-Loc"   , "MemWindow"       , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				stripMasters.AddChild( window );

				// Strip Master Switches becomes the first child of the DAW node, ahead of Master
				// Section and the nested functions.
				dawNode.AddChild( stripMasters );

				//Master Section
				var masterSection = ToggleDomain( "Master Section" );
				//Keyboard Shortcuts
				var keyboardShortcuts = ToggleDomain( "Keyboard Shortcuts" );
				// The keyboard shortcut keys all share the "Ed" prefix, while their labels name
				// modifier keys; for example, "Ctrl/Clutch" passes "EdControl".
				keyboardShortcuts.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Undo"      , "EdUndo"       , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				keyboardShortcuts.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Save"      , "EdSave"       , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				keyboardShortcuts.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Shift/Add" , "EdShift"      , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				keyboardShortcuts.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Option/All", "EdOption"     , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				keyboardShortcuts.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Ctrl/Clutch", "EdControl"   , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				keyboardShortcuts.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "CMD/Alt/Fine","EdAlt"       , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				masterSection.AddChild( keyboardShortcuts );

				//Function Keys
				var functionKeys = ToggleDomain( "Function Keys" );
				functionKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "F1"    , "F1"                , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				// Only F1 and F8 are listed, and the "F8/ESC" label passes "F8".
				functionKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "F8/ESC", "F8"                , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				masterSection.AddChild( functionKeys );

				//Auto Mode
				var autoMode = ToggleDomain( "Auto Mode" );
				autoMode.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Read"    , "AutoRead"        , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				autoMode.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Latch"   , "AutoLatch"       , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				autoMode.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Trim"    , "AutoTrim"        , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				autoMode.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Touch"   , "AutoTouch"       , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				autoMode.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Write"   , "AutoWrite"       , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				autoMode.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Off"     , "AutoOff"         , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				masterSection.AddChild( autoMode );

				//Status/Group
				var statusGroup = ToggleDomain( "Status/Group" );
				statusGroup.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Auto", "AutoStatus"        , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				statusGroup.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Group", "GroupStatus"       , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				statusGroup.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Suspend", "GroupSuspend"   , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				masterSection.AddChild( statusGroup );

				// use function to add nodes, children
				AddTransportKeys( masterSection, AssignerRegularity.MultipleDaw, d, dawName );

				//Automation Write Enable
				var autoWriteEnable = ToggleDomain( "Automation Write Enable" );
				autoWriteEnable.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "AE Plugin", "AutoEnablePlugin"   , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				autoWriteEnable.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "AE Vol", "AutoEnableFader"      , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				autoWriteEnable.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "AE S Vol", "AutoEnableSend"     , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				autoWriteEnable.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "AE Pan", "AutoEnablePan"       , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				autoWriteEnable.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "AE Mute", "AutoEnableMute"     , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				autoWriteEnable.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "AE S Mute", "AutoEnableSendMute", AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				masterSection.AddChild( autoWriteEnable );

				//Keypad
				var keypad = ToggleDomain( "Keypad" );
				keypad.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "+", "KeypadPlus"     , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				keypad.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "-", "KeypadMinus"    , AssignerRegularity.MultipleDaw, d, 0, AssignerFunctionLocation.RemoteFront, false, dawName )));
				masterSection.AddChild( keypad );

				// Master Section becomes the second child of the DAW node.
				dawNode.AddChild( masterSection );

				//nested functions
				AddNestedFunctions( dawNode, AssignerRegularity.MultipleDaw, d, dawName );

				//finish the DAW
				dawBranch.AddChild( dawNode );
			}

			//Master DAW
			{
				// Built once, after the loop, so it is always the last child of the root whatever
				// AllRegulars returns.
				var masterDaw = ToggleDomain( "Master DAW" );

				//Master Section
				var masterSection = ToggleDomain( "Master Section" );
				
				// use function to add nodes, children
				AddTransportKeys( masterSection, AssignerRegularity.MasterDaw, 0, "DAW" );

				masterDaw.AddChild( masterSection );

				//nested functions
				AddNestedFunctions( masterDaw, AssignerRegularity.MasterDaw, 0, "DAW" );

				//finish the DAW
				dawBranch.AddChild( masterDaw );
			}

		}

		/// <summary>
		/// add in the transport keys
		/// </summary>
		private void AddTransportKeys ( MenuListNode parent, AssignerRegularity regularity, int index, string category )
		{
			//Transport Keys
			var transportKeys = ToggleDomain( "Transport Keys" );
			// Builds twelve transport leaves in one group and attaches it to parent. Every leaf
			// takes the regularity, index and category passed in, so the per-DAW and Master DAW
			// nodes get identical labels and keys and differ only in those three values.
			transportKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "RTZ"  , "Rtz", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			transportKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "END"  , "End", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			transportKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "On-Line"  , "Online", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			transportKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Loop"  , "Loop", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			transportKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Quick Punch"  , "QuickPunch", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			transportKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Rewind"  , "Rw", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			transportKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Fast Forward"  , "Fw", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			transportKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Stop"  , "Stop", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			transportKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Play"  , "Play", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			transportKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Rec"  , "Rec", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			// The "<" and ">" labels pass the NudgeDown and NudgeUp keys.
			transportKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "<"  , "NudgeDown", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			transportKeys.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( ">"  , "NudgeUp", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			parent.AddChild( transportKeys );
		}

		/// <summary>
		/// add in the nested functions
		/// </summary>
		private void AddNestedFunctions ( MenuListNode parent, AssignerRegularity regularity, int index, string category )
		{
			//PRIRORA Nested Functions
			var nestedFunctions = ToggleDomain( "PRIRORA Nested Functions" );
			// Builds three leaves (Prev, Next, Goto Marker 1) with the given regularity, index and
			// category, then attaches them to parent as one group.
			nestedFunctions.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Prev", "Prev", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			nestedFunctions.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Next", "Next", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			nestedFunctions.AddChild( new FunctionMenuListNode( new SoftKeyFunctionMenuItem( "Goto Marker 1", "GotoMarker1", regularity, index, 0, AssignerFunctionLocation.RemoteFront, false, category )));
			parent.AddChild( nestedFunctions );
		}

	}
}
