using PRIRORA.AssignerGroups;
using PRIRORA.FrontPanel.AssignerConfig.GroupBuilders;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel
{
	/// <summary>
	/// <para>
	/// Perform assignments that are only done once on startup.
	/// </para>
	/// <para>
	/// ie: Any assignments that should only be done once per trhe entire life of the FrontPanel.
	/// All functions that are non-uniformly watching can have their assignments tracked,
	/// changing and reassigning functions as you go around the surface.  Non-uniform assignments are a problem for functions
	/// that have outward feedback in some way (ie a textual display, a display of a current value or state, but not including
	/// funtions that by their nature are static, such as a set up button) because it would be hard to track which function is
	/// giving the output to the control and on which surface.
	/// </para>
	/// One such issue is a function that has a source with a message stored in it: a number of functions have initial messages that
	/// are always going to be the same on whatever surface they are on.  However, they have to be completely removed from the Assigner,
	/// replaced with a function that is the class with the message loaded into the source and re-assigned to a control.  This causes
	/// an unecessary flash when scrolling around the surfaces, and can also be race-condition dependent.  They're also more code and
	/// a lot of repetition, which has to then be repeated for the colouring as well.  The alternative is to create them all at start up,
	/// assigned to their initial control and then just never touch them afterwards.
	/// </summary>
	internal static class ChannelStripsInitialAssignments
	{
		/// <summary>
		/// Perform assignments that need only to happen once in the life of the FrontPanel, but have to wait until connections are established to
		/// dll-sets, so can't be done until the FrontPanel main window is wholly created.
		/// </summary>
		internal static void MakeInitialAssignments()
		{
			// Regular and index 0 with the master channel location mark this as the single master
			// path source shared by the bay popup assigner below.
			var masterSelectedPath = new NetworkFunctionId("MasterSelectedPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
			// Strip groups must have their controls created before any strip assignment that
			// follows.
			StripGroups.MakeInitialAssignmentsOnceControlsCreated();

			// Covers strips 1 to 12; both control group names pair by position with the two
			// function group names.
			var stripAssigner = new GuiBankGroupAssigner(new[] { "StripVisibilityControls", "StripControls" }, AssignerRegularity.PerStrip, 1, 12,
				new[] { "StripVisibilityFunctions", "StripFunctions" }, 1, null);


			var selectFunctions = new System.Collections.Generic.List<FunctionId>();
			// Strips run 1 to 12 inclusive, matching the bank range given to the strip assigner
			// above.
			for (var stripInRange = 1; stripInRange <= 12; stripInRange++)
			{
				selectFunctions.Add(new NetworkFunctionId("StripFunctions.SelectSwitch", AssignerRegularity.PerStrip, stripInRange, 0, AssignerFunctionLocation.Here));
			}
			// Registers bank 1 with one select switch function per strip, in strip order.
			GuiStripSelectSwitchManager.Instance.AddBank(1, selectFunctions, stripAssigner);

			// The 12 and 1 here must agree with the strip count and bank number used above.
			Singleton<SpillManager>.Instance.CreateReportingFunctionsForBank(stripAssigner, "StripFunctions.SpillSwitch", 12);

			// Groups of controls that are not regular specific that will be assigned once only on startup. Switching path will send the correct regular downstairs to be setup.
			new SelectedPathGroupAssigner("BayPopup", AssignerRegularity.PerChan, 1, "BayPopupFunctions", "Overview", masterSelectedPath);

			// Path regular 1 is assigned once; switching path sends the correct regular downstream
			// instead of reassigning.
			Singleton<GroupManager>.Instance.Assign(new ControlGroupId("GlobalBayControls", AssignerRegularity.PerChan, 1, 0), new FunctionGroupId("GlobalBayFunctions", AssignerRegularity.PerChan, 1, 0));

			// One fixed assignment per strip, 1 to 12 inclusive.
			for (var i = 1; i <= 12; ++i)
			{
				Singleton<GroupManager>.Instance.Assign(new ControlGroupId("GlobalStripControls", AssignerRegularity.PerStrip, i, 0), new FunctionGroupId("GlobalStripFunctions", AssignerRegularity.PerStrip, i, 0));
			}

			// Both label groups fall back to the same blank bay label function group when a slot
			// has nothing to show.
			new StripEncoderLabelGroupAssigner(new ControlGroupId("BayLabels", AssignerRegularity.PerChan, 1, 0), "ChanTileFunctionPanelLabelFunctions", ChanTileFunctionPanelLabelsGroups.BlankBayLabelFunctionGroupId);
			new StripEncoderLabelGroupAssigner(new ControlGroupId("EffectsFXBayLabels", AssignerRegularity.PerChan, 1, 0), "ChanTileFunctionPanelLabelFunctions", ChanTileFunctionPanelLabelsGroups.BlankBayLabelFunctionGroupId);
		}
	}
}
