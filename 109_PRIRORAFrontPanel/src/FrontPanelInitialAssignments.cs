using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.FrontPanel.AssignerConfig;
using PRIRORA.FrontPanel.AssignerConfig.GroupBuilders;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;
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
	internal static class FrontPanelInitialAssignments
	{
		/// <summary>
		/// Perform assignments that need only to happen once in the life of the FrontPanel, but have to wait until connections are established to
		/// dll-sets, so can't be done until the FrontPanel main window is wholly created.
		/// </summary>
		internal static void MakeInitialAssignments()
		{

			// Each step assigns an independent group, so the order here carries no dependency
			// shown in this file.
			MakeInitialBankSelectionGroupAssignments();
			MakeInitialMatrixGroupAssignments();
			MakeInitialBaySectionSelectorAssignments();
			MakeInitialSnmpCredentialTransferAssignments();
			MakeInitialDawGroupsAssignments();
			MakeInitialPathLinkFastSetupAssignments();
			MakeInitialUserKeysAssignments();

		}

		/// <summary>
		/// Setup controls that assign the GlobalBankSelectors for the bank selector popups
		/// </summary>
		private static void MakeInitialBankSelectionGroupAssignments()
		{
			// Each tuple pairs a control group (Item1) with the function group (Item2) it is
			// statically assigned to.
			foreach (var bankSelectorGroupAndFunction in BankSelectorPopupGroups.GroupIdsForStaticAssignment)
			{
				Singleton<GroupManager>.Instance.Assign(bankSelectorGroupAndFunction.Item1, bankSelectorGroupAndFunction.Item2);
			}
		}
		
		private static void MakeInitialMatrixGroupAssignments()
		{
			// Route controls don't assign to anything until they're on the button(' group. the group assigners will do this
			// in a flexible way that consumes resource properly. The controls are in various different regulars, so we need
			// to consume the resource in an extended style.

			new MatrixCrosspointBankGroupAssigner("CrosspointControls", "CrosspointFunctions");
			// Routes 1 to 12 inclusive, one FullStrip regular per route.
			for (var route = 1; route <= 12; route++)
			{
				Singleton<GroupManager>.Instance.Assign(new ControlGroupId("CrosspointSelectControls", AssignerRegularity.PerStrip, route, 0), new FunctionGroupId("CrosspointSelectFunctions", AssignerRegularity.PerStrip, route, 0));
			}
			Singleton<GroupManager>.Instance.Assign(new ControlGroupId("CrosspointRowSelectControls", AssignerRegularity.PerConsole, 0, 0), new FunctionGroupId("CrosspointRowSelectFunctions", AssignerRegularity.PerConsole, 0, 0));

			new MatrixCrosspointInputBankGroupAssigner("InputRouteNameControls", "InputRouteNameFunctions");

			// When an output slot has no function, the Module-level "Empty" function group is
			// shown in its place.
			new MatrixOutputBankGroupAssigner("MatrixOutputControls", "MatrixOutputFunctions", 0,new FunctionGroupId("MatrixOutputFunctions.Empty", AssignerRegularity.PerConsole, 0, 0));

			new StripEncoderLabelGroupAssigner(new ControlGroupId("MatrixEncoderLabelControls", AssignerRegularity.PerConsole, 0, 0), "ChanTileFunctionPanelLabelFunctions", ChanTileFunctionPanelLabelsGroups.BlankBayLabelFunctionGroupId);
			Singleton<GroupManager>.Instance.Assign(MatrixMenuGroups.MatrixMenuControlGroupId, MatrixMenuGroups.MatrixMenuFunctionGroupId);
			// A single direct control-to-function assignment rather than a group assignment.
			AssignerLib.Assigner.TheAssigner.AssignById(new ControlId("StatusBarListReceivingControl", AssignerRegularity.PerConsole), new FunctionId("Combined Status", AssignerRegularity.PerConsole));
		}

		public static void MakeInitialBaySectionSelectorAssignments()
		{
			Singleton<GroupManager>.Instance.Assign(SurfaceGroups.SelectChannelViewSectionIntoBayCtrlGrpId, SurfaceGroups.SelectChannelViewSectionIntoBayFnGrpId);
		}

		private static void MakeInitialSnmpCredentialTransferAssignments()
		{
			Singleton<GroupManager>.Instance.Assign(SnmpTransferCredentialsGroup.SnmpTransferCredentialsControlGroupId, SnmpTransferCredentialsGroup.SnmpTransferCredentialsFunctionGroupId);
		}

		private static void MakeInitialDawGroupsAssignments()
		{
			// Assign Daw Popout button groups
			foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerControlledDaw))
			{
				// One popout group per DawShortcutButton regular, whatever range that regularity
				// defines.
				Singleton<GroupManager>.Instance.Assign(new ControlGroupId("DawPopoutControls", AssignerRegularity.PerControlledDaw, regular, 0), new FunctionGroupId("DawPopoutFunctions", AssignerRegularity.PerControlledDaw, regular, 0));
			}
		}

		private static void MakeInitialPathLinkFastSetupAssignments()
		{
			// Assign groups for FastSetup whole channel linking.
			new RegularityRegularGroupAssigner("PathLinkFastSetupControls", AssignerRegularity.PerChan, 1, "PathLinkFastSetupFunctions", new NetworkFunctionId(GroupSharedFunctions.PathListLinkingSourcePathFunctionId), null, null, true);
		}

		private static void MakeInitialUserKeysAssignments()
		{
			// Module-level user keys are assigned once here and never reassigned.
			Singleton<GroupManager>.Instance.Assign(new ControlGroupId("ChannelViewUserButtonsControls", AssignerRegularity.PerConsole, 0, 0), new FunctionGroupId("ChannelViewUserButtonsFunctions", AssignerRegularity.PerConsole, 0, 0));
		}
	}
}
