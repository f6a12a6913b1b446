/*
 * Defines the overview screen's control groups and the function groups that match them, for the
 * assigner's group builder. BuildControlGroups and BuildFunctionGroups each run four builders in
 * the same order: banks or paths, global strip, root, then external window and zoom. For every one
 * of the 53 banks and every surface specifier, a control group of 21 per-bank controls is made.
 * For every path regularity specifier, a function group of 21 entries is made in the same order,
 * with NoFunctionId, LedOnId or LedOffId filling the slots a path lacks. Each control group here
 * has a function list of the same length and order. Groups are created and filled inside the
 * methods, and none is kept in a field or returned.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace OverviewScreen
{
	internal class PluginActivityQueue : GroupBuilder
	{
		/// <summary>
		/// Number of banks. The "D2" format gives names from OverviewBank01 to OverviewBank53, and
		/// the OverviewSurface and OverviewSurfaceFunctions groups each get one entry per bank.
		/// </summary>
		private const int BankCount = 53;
		private const int MaxSurface = 12;
		public PluginActivityQueue()
		{

		}

		/// <summary>
		/// The four control builders run in the same order as their function counterparts in
		/// BuildFunctionGroups.
		/// </summary>
		protected override void BuildControlGroups()
		{
			BuildBankControlGroups();
			BuildGlobalStripControlGroups();
			BuildRootControlGroup();
			BuildExternalWindowAndZoomControlGroups();
		}

		protected override void BuildFunctionGroups()
		{
			BuildPathFunctionGroups();
			BuildGlobalStripFunctionGroups();
			BuildRootFunctionGroup();
			BuildExternalWindowAndZoomFunctionGroups();
		}

		/// <summary>
		/// Builds a group of the 21 per-bank controls for every bank and every surface specifier in
		/// the range 1 to MaxSurface. It then adds one bay group for link mode and one global group
		/// that holds each bank's AssignGuiBankToScreen control.
		/// </summary>
		private void BuildBankControlGroups()
		{
			for (int bank = 1; bank <= BankCount; ++bank)
			{
				// For example, bank 7 gives "OverviewBank07", so the fader control becomes
				// "OverviewBank07.OverviewFader".
				string baseName = "OverviewBank" + bank.ToString("D2");

				// By name and position, the 21 controls below match the 21 entries each path
				// function group gets, from OverviewDualLeds first to OverviewBarRecallProtect
				// last. Keep that count and order in step with BuildPathFunctionGroups and with
				// its blank group.
				foreach (ControlGroupSpecifier spec in GetControlGroupSpecifiers(AssignerRegularity.Surface, 1, MaxSurface))
				{
					// The id combines the specifier with the bank base name, so each bank gets a
					// separate group for each surface specifier.
					ControlGroup group = new ControlGroup(spec.ToControlGroupId(baseName));
					group.AddControl(baseName + ".OverviewDualLeds");
					group.AddControl(baseName + ".OverviewSignalMeter");
					group.AddControl(baseName + ".OverviewPhantomLed");
					group.AddControl(baseName + ".OverviewPhantomLedTB");
					group.AddControl(baseName + ".OverviewPhaseLed");
					group.AddControl(baseName + ".OverviewPhaseLedTB");
					group.AddControl(baseName + ".OverviewChannelShortName");
					group.AddControl(baseName + ".OverviewChannelColor");
					group.AddControl(baseName + ".OverviewFader");
					group.AddControl(baseName + ".OverviewCompressorMeter");
					group.AddControl(baseName + ".OverviewGateMeter");
					group.AddControl(baseName + ".OverviewGateMeterIn");
					group.AddControl(baseName + ".OverviewInsert1");
					group.AddControl(baseName + ".OverviewInsert2");
					group.AddControl(baseName + ".OverviewSolo");
					group.AddControl(baseName + ".OverviewMute");
					group.AddControl(baseName + ".OverviewBarVisibility");
					group.AddControl(baseName + ".OverviewBarSelect");
					group.AddControl(baseName + ".OverviewMeterExpanded");
					group.AddControl(baseName + ".DSPDeallocated");
					group.AddControl(baseName + ".OverviewBarRecallProtect");
				}
			}

			// This group is built with Bay regularity and the numbers 2 and 0. Its single control
			// pairs with the PathLink.Mode entry of OverviewBayFunctions.
			ControlGroup bayGroup = new ControlGroup(new ControlGroupId("OverviewBay", AssignerRegularity.Bay, 2, 0));
			bayGroup.AddControl("OverviewScreenControls.LinkMode");

			ControlGroup surfaceGroup = new ControlGroup(new ControlGroupId("OverviewSurface", AssignerRegularity.Global, 0, 1));
			// Adds 53 controls in bank order, one per bank name. OverviewSurfaceFunctions gets the
			// same count.
			for (int bank = 1; bank <= BankCount; ++bank)
			{
				surfaceGroup.AddControl("OverviewBank" + bank.ToString("D2") + ".AssignGuiBankToScreen");
			}
		}

		/// <summary>
		/// Gives each bank and surface specifier a group that holds only the SelectSwitch control
		/// under the bank's GlobalStripControls prefix.
		/// </summary>
		private void BuildGlobalStripControlGroups()
		{
			for (int bank = 1; bank <= BankCount; ++bank)
			{
				// For example, bank 12 yields "OverviewBank12.GlobalStripControls", so the control
				// is "OverviewBank12.GlobalStripControls.SelectSwitch".
				string baseName = "OverviewBank" + bank.ToString("D2") + ".GlobalStripControls";

				foreach (ControlGroupSpecifier spec in GetControlGroupSpecifiers(AssignerRegularity.Surface, 1, MaxSurface))
				{
					ControlGroup group = new ControlGroup(spec.ToControlGroupId(baseName));
					group.AddControl(baseName + ".SelectSwitch");
				}

			}
		}

		private void BuildRootControlGroup()
		{
			// Holds twenty global controls: five view selectors, then a paging control with its
			// Min and Max for each of the five views. BuildRootFunctionGroup adds its 20 functions
			// in the same sequence.
			ControlGroup rootGroup = new ControlGroup("OverviewRootControlGroup", AssignerRegularity.Global, 0, 0);
			rootGroup.AddControl("OverviewRootButtons.OverviewViewNoPaddingSelectedControl");
			rootGroup.AddControl("OverviewRootButtons.InputViewSelectedControl");
			rootGroup.AddControl("OverviewRootButtons.OutputViewSelectedControl");
			rootGroup.AddControl("OverviewRootButtons.TileViewSelectedControl");
			rootGroup.AddControl("OverviewRootButtons.RemoteTileViewSelectedControl");
			rootGroup.AddControl("OverviewRootButtons.OverviewNoPaddingPaging");
			rootGroup.AddControl("OverviewRootButtons.OverviewNoPaddingPagingMin");
			rootGroup.AddControl("OverviewRootButtons.OverviewNoPaddingPagingMax");
			rootGroup.AddControl("OverviewRootButtons.InputPaging");
			rootGroup.AddControl("OverviewRootButtons.InputPagingMin");
			rootGroup.AddControl("OverviewRootButtons.InputPagingMax");
			rootGroup.AddControl("OverviewRootButtons.OutputPaging");
			rootGroup.AddControl("OverviewRootButtons.OutputPagingMin");
			rootGroup.AddControl("OverviewRootButtons.OutputPagingMax");
			rootGroup.AddControl("OverviewRootButtons.TilePaging");
			rootGroup.AddControl("OverviewRootButtons.TilePagingMin");
			rootGroup.AddControl("OverviewRootButtons.TilePagingMax");
			rootGroup.AddControl("OverviewRootButtons.RemoteTilePaging");
			rootGroup.AddControl("OverviewRootButtons.RemoteTilePagingMin");
			rootGroup.AddControl("OverviewRootButtons.RemoteTilePagingMax");
		}

		/// <summary>
		/// Builds one workspace group for the external window selector and one global group for the
		/// zoom mode control and its seven output type buttons. The eight zoom controls match the
		/// eight zoom functions.
		/// </summary>
		private void BuildExternalWindowAndZoomControlGroups()
		{
			ControlGroup externalWindowGroup = new ControlGroup("ExternalWindowInfoControlGroup", AssignerRegularity.Workspace, 0, 0);
			externalWindowGroup.AddControl("ExternalWindowSelectOverview");

			ControlGroup zoomModeControl = new ControlGroup("OverviewZoomControlGroup", AssignerRegularity.Global, 0, 0);
			zoomModeControl.AddControl("ZoomModeControl");
			zoomModeControl.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputAll");
			zoomModeControl.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerAux");
			zoomModeControl.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerMaster");
			zoomModeControl.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerStem");
			zoomModeControl.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerVca");
			zoomModeControl.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerMatrixChan");
			zoomModeControl.AddControl("OverviewZoomOutputTypeButtons.DisplayOutputPerSoloChan");
		}

		/// <summary>
		/// Builds the function side of the bank groups: a blank group, one group per path
		/// regularity specifier, and the bay and surface function groups.
		/// </summary>
		private void BuildPathFunctionGroups()
		{
			// Sixteen NoFunctionId entries followed by five fixed entries give 21, the per-bank
			// control count. Slots 17, 19 and 20 get LedOffId, and slots 18 and 21 get
			// NoFunctionId.
			FunctionGroup blankGroup = new FunctionGroup("BlankOverviewFunctions", AssignerRegularity.Workspace, 0, 0);

			for (int overviewIndex = 0; overviewIndex < 16; overviewIndex++)
			{
				blankGroup.AddFunction(NoFunctionId);
			}
			blankGroup.AddFunction(LedOffId);
			blankGroup.AddFunction(NoFunctionId);
			blankGroup.AddFunction(LedOffId);
			blankGroup.AddFunction(LedOffId);
			blankGroup.AddFunction(NoFunctionId);
			
			// Flattens the specifiers of every path regularity into one sequence. Each specifier
			// yields a group whose id is built from "OverviewFunctions".
			foreach (FunctionGroupSpecifier spec in PathRegularityConfig.AllPathRegularities.SelectMany(pathRegularity => GetFunctionGroupSpecifiers(pathRegularity)))
			{
				FunctionGroup group = new FunctionGroup(spec.ToFunctionGroupId("OverviewFunctions"));
				AssignerRegularity regularity = spec.Regularity;
				int regular = spec.Regular;

				// Slot 1 pairs with OverviewDualLeds: it is LedOnId for double-input paths and
				// LedOffId otherwise.
				group.AddFunction(PathRegularityConfig.HasDoubleInput(regularity) ? LedOnId : LedOffId);

				// Slot 2 pairs with the signal meter; the placeholder keeps the later slots in
				// position when there is no meter.
				if (PathRegularityConfig.HasMeter(regularity, true))
				{
					GroupBuilderNetworkLocationHelpers.AddFunction(group, "Meter");
				}
				else { group.AddFunction(NoFunctionId); }
				// Slots 3 and 4 are the phantom LEDs. Standard input is tested first, so a
				// regularity that reports both gets one PhantomPower entry plus a placeholder.
				// Double input gets two entries told apart by a last argument of 1 and 2, and any
				// other path gets two placeholders.
				if (PathRegularityConfig.HasStandardInput(regularity))
				{
					GroupBuilderNetworkLocationHelpers.AddFunction(group, "PhantomPower");
					group.AddFunction(NoFunctionId);
				}
				else if (PathRegularityConfig.HasDoubleInput(regularity))
				{
					GroupBuilderNetworkLocationHelpers.AddFunction(group, "PhantomPower", null, null, 1);
					GroupBuilderNetworkLocationHelpers.AddFunction(group, "PhantomPower", null, null, 2);
				}
				else
				{
					group.AddFunction(NoFunctionId);
					group.AddFunction(NoFunctionId);
				}



				// Slots 5 and 6 are the phase LEDs, filled only when HasPolarityInvert holds.
				// Double input then takes both slots, and other paths get one entry plus a
				// placeholder.
				if (PathRegularityConfig.HasPolarityInvert(regularity))
				{
					if (PathRegularityConfig.HasDoubleInput(regularity))
					{
						GroupBuilderNetworkLocationHelpers.AddFunction(group, "InputPolarity", null, null, 1);
						GroupBuilderNetworkLocationHelpers.AddFunction(group, "InputPolarity", null, null, 2);
					}
					else
					{
						GroupBuilderNetworkLocationHelpers.AddFunction(group, "InputPolarity");
						group.AddFunction(NoFunctionId);
					}
				}
				else { group.AddFunction(NoFunctionId); group.AddFunction(NoFunctionId); }

				// Slots 7 to 9 (label, colour and fader) are added for every path regularity
				// without a check.
				GroupBuilderNetworkLocationHelpers.AddFunction(group, "PathLabel");
				GroupBuilderNetworkLocationHelpers.AddFunction(group, "PathColourLed");
				GroupBuilderNetworkLocationHelpers.AddFunction(group, "FaderGain");

				// Slots 10 to 12 pair with the compressor meter, gate meter and gate input
				// controls. Without dynamics, all three are placeholders.
				if (PathRegularityConfig.HasDynamics(regularity))
				{
					GroupBuilderNetworkLocationHelpers.AddFunction(group, "CompMeter");
					GroupBuilderNetworkLocationHelpers.AddFunction(group, "GateStatusMeter");
					GroupBuilderNetworkLocationHelpers.AddFunction(group, "GateIn");
				}
				else
				{
					group.AddFunction(NoFunctionId);
					group.AddFunction(NoFunctionId);
					group.AddFunction(NoFunctionId);
				}

				if (PathRegularityConfig.HasTwoInserts(regularity))
				{
					GroupBuilderNetworkLocationHelpers.AddFunction(group, "InsertInA");
					GroupBuilderNetworkLocationHelpers.AddFunction(group, "InsertInB");
				}
				else
				{
					group.AddFunction(NoFunctionId);
					group.AddFunction(NoFunctionId);
				}

				// Slot 15 pairs with OverviewSolo and gets exactly one entry whichever branch
				// runs.
				if (PathRegularityConfig.HasSolo(regularity))
				{
					if (PathRegularityConfig.HasSoloInPlace(regularity))
					{
						// A TwoToOneSwitch is built from the path's Solo and PressHold.SIP
						// functions, a CombinedSoloSIP id and the workspace SoloInPlaceEnable
						// function. Only the Id of its CombinedSwitchFunction goes into the slot.
						group.AddFunction(new TwoToOneSwitch(
							new NetworkFunctionId("Solo", regularity, regular),
							new NetworkFunctionId("PressHold.SIP", regularity, regular),
							new FunctionId("CombinedSoloSIP", regularity, regular),
							new NetworkFunctionId("SoloInPlaceEnable", AssignerRegularity.Workspace, 0))
						.CombinedSwitchFunction.Id);
					}
					else
					{
						GroupBuilderNetworkLocationHelpers.AddFunction(group, "Solo");
					}
				}
				else { group.AddFunction(NoFunctionId); }
				// Slot 16 pairs with OverviewMute.
				GroupBuilderNetworkLocationHelpers.AddFunction(group, "FaderMute");

				// Slot 17 pairs with OverviewBarVisibility and is LedOnId in every path group,
				// whereas the blank group holds LedOffId here.
				group.AddFunction(LedOnId);
				GroupBuilderNetworkLocationHelpers.AddFunction(group, "IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.UiThread);
				// Slot 19 pairs with OverviewMeterExpanded. It is given Workspace, 0, 0 explicitly
				// instead of nulls, and a persisting property object location.
				GroupBuilderNetworkLocationHelpers.AddFunction(group, "OverviewMeterExpanded", AssignerRegularity.Workspace, 0, 0, AssignerFunctionLocation.PropertyObjectWithPersistence);

				// Slots 20 and 21 close the list, pairing with DSPDeallocated and
				// OverviewBarRecallProtect. Each falls back to a placeholder when its check fails.
				if (PathRegularityConfig.HasDspInterop(regularity))
				{
					GroupBuilderNetworkLocationHelpers.AddFunction(group, "DSPDeallocated");
				}
				else group.AddFunction(NoFunctionId);

				if (PathRegularityConfig.HasSnapshotProtect(regularity))
				{
					GroupBuilderNetworkLocationHelpers.AddFunction(group, "PathSnapshotProtect");
				}
				else group.AddFunction(NoFunctionId);
			}

			// Holds a single entry, paired with the LinkMode control of the OverviewBay group.
			FunctionGroup bayFunctions = new FunctionGroup(new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.Workspace, 0, 0));
			GroupBuilderNetworkLocationHelpers.AddFunction(bayFunctions, "PathLink.Mode", null, null, null, AssignerFunctionLocation.UiThread);

			FunctionGroup surfaceFunctions = new FunctionGroup(new FunctionGroupId("OverviewSurfaceFunctions", AssignerRegularity.Global, 0, 1));
			// Adds one entry per bank, 53 in all, to match the 53 AssignGuiBankToScreen controls
			// of OverviewSurface.
			for (int bank = 1; bank <= BankCount; ++bank)
			{
				GroupBuilderNetworkLocationHelpers.AddFunction(surfaceFunctions, "AssignGuiBankToScreen", null, null, null, AssignerFunctionLocation.UiThread);
			}
		}

		/// <summary>
		/// Mirrors BuildGlobalStripControlGroups bank by bank and specifier by specifier, with one
		/// SelectSwitch function per group.
		/// </summary>
		private void BuildGlobalStripFunctionGroups()
		{
			for (int bank = 1; bank <= BankCount; ++bank)
			{
				string baseName = "OverviewBank" + bank.ToString("D2");

				foreach (FunctionGroupSpecifier spec in GetFunctionGroupSpecifiers(AssignerRegularity.Surface, 1, MaxSurface))
				{
					// The group name carries the ".GlobalStripFunctions" suffix, but the function
					// name uses only the bank base name, for example
					// "OverviewBank03.SelectSwitch".
					FunctionGroup group = new FunctionGroup(spec.ToFunctionGroupId(baseName + ".GlobalStripFunctions"));
					group.AddFunction(baseName + ".SelectSwitch");
				}
			}
		}

		/// <summary>
		/// Adds 20 global UI-thread functions in the order of the root controls: five view
		/// selections, then a base, Min and Max paging function for each of the five views.
		/// </summary>
		private void BuildRootFunctionGroup()
		{
			FunctionGroup func = new FunctionGroup("OverviewRootFunctionGroup", AssignerRegularity.Global, 0, 0);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "SelectedOverviewViewNoPadding", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "SelectOverviewInputView", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "SelectOverviewOutputView", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "SelectOverviewTileView", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "SelectOverviewRemoteTileView", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);

			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewNoPadding", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewNoPadding.Min", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewNoPadding.Max", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);

			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewInputs", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewInputs.Min", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewInputs.Max", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);

			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewOutputs", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewOutputs.Min", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewOutputs.Max", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);

			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewTiles", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewTiles.Min", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewTiles.Max", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);

			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewRemoteTiles", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewRemoteTiles.Min", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(func, "PagingOverviewRemoteTiles.Max", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
		}

		private void BuildExternalWindowAndZoomFunctionGroups()
		{
			// The group is passed straight to AddFunction. Its single SelectOverview entry pairs
			// with ExternalWindowSelectOverview.
			GroupBuilderNetworkLocationHelpers.AddFunction(new FunctionGroup("ExternalWindowInfoFunctionGroup", AssignerRegularity.Workspace, 0, 0),
			"SelectOverview",
			AssignerRegularity.Workspace, 0, 0,
			AssignerFunctionLocation.UiThread);

			// Zoom mode comes first, then seven output type functions, in the same order as the
			// zoom control group's buttons.
			FunctionGroup zoomFuncGroup = new FunctionGroup("OverviewZoomFunctionGroup", AssignerRegularity.Global, 0, 0);
			GroupBuilderNetworkLocationHelpers.AddFunction(zoomFuncGroup, "OverviewZoomModeFunction", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(zoomFuncGroup, "DisplayOutputAll", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(zoomFuncGroup, "DisplayOutputPerAux", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(zoomFuncGroup, "DisplayOutputPerMaster", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(zoomFuncGroup, "DisplayOutputPerStem", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(zoomFuncGroup, "DisplayOutputPerVca", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(zoomFuncGroup, "DisplayOutputPerMatrixChan", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
			GroupBuilderNetworkLocationHelpers.AddFunction(zoomFuncGroup, "DisplayOutputPerSoloChan", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.UiThread);
		}
	}
}
