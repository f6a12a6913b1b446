/*
 * Rewrites the group's placeholder function ids into concrete network functions for the latest
 * query result. HandleQueryResult pairs the queried path with this group's own regularity and
 * regular to find a source and a destination path, then asks the base to reapply its contained
 * functions while holding the group content lock. MapFunctionId then chooses a function name,
 * regularity, regular and index from those two paths. Two console-level controls set static flags
 * that every instance shares, and GenerateId reads them to choose between a route gain and a VCA
 * fader gain.
 */
using System;
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using static PRIRORA.AssignerLib.Assigner;

using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.GraphicsAssignerLib.Query;

using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.GraphicsAssignerLib.Groups
{
	/// <summary>
	/// This group is used for the Quick Menu Query functionality.
	/// Toggle it allows users to see the D&amp;F mapping of the currently selected bus or lower level via
	/// the QueryModes.
	/// </summary>
	public class QueryFunctionGroup : FunctionGroup
	{
		public QueryFunctionGroup(FunctionGroupId functionGroupId, IHandlesQueryEvents queryEvents)
			: base(functionGroupId)
		{
			queryEvents.OnQueryResultEvent += HandleQueryResult;
			CreateVcaQueryModeControls();
		}

		private void CreateVcaQueryModeControls()
		{
			// The guard is static, so only the first instance creates the controls, and all later
			// instances read the same static flags.
			if (vcaQueryModeControlsCreated)
			{
				return;
			}

			vcaQueryModeControlsCreated = true;

			var regList = new[] { AssignerRegularity.PerStem, AssignerRegularity.PerAux };

			for (var regIndex = 0; regIndex < regList.Length; regIndex++)
			{
				// This is declared inside the loop body, so each lambda captures its own
				// regularity rather than the loop index.
				var currentReg = regList[regIndex];
				var autoEventAssignerControl = new AutoEventAssignerControl(
					$"QueryFunctionGroup.VcaControl.{currentReg}", AssignerRegularity.PerConsole, 0);
				autoEventAssignerControl.DisplayChanged += (ce, ea) => this.OnVcaQueryModeChanged(ea, currentReg);
				TheAssigner.AssignByName(autoEventAssignerControl, $"VcaQueryMode{currentReg}", AssignerRegularity.PerConsole, 0, 0);
			}
		}

		private void OnVcaQueryModeChanged(ValueEventArgs e, AssignerRegularity r)
		{
			if (e is LedValueEventArgs args)
			{
				// Any LED state other than Off counts as enabled.
				var boolVersion = args.LedStatus != LedStatus.Off;
				switch (r)
				{
					case AssignerRegularity.PerStem:
						queryContBusEnabled = boolVersion;							
						break;
					case AssignerRegularity.PerAux:
						queryContMasterEnabled = boolVersion;
						break;
					default:
						PriroraAssert.Assert(false, "Unexpected regularity for F&F Vca Control changed");
						break;
				}
			}
		}

		private void HandleQueryResult(QueryResult queryResult)
		{
			// Make any potential function map edits safe:
			lock (GroupManager.GroupContentLock)
			{
				// If no route relation is found, both paths stay null and every mapped id becomes
				// NoFunctionId.
				this.sourcePath = null;
				this.destPath = null;

				// Use the source and destination calls provided by QueryUtils
				var currentPath = new RegularAndRegularity(Id.Regularity, Id.Regular);
				QueryUtils.DetermineSourceAndDestination(queryResult, currentPath, out sourcePath, out destPath);

				base.ApplyContainedFunctionsToAllControlGroups();
			}
		}

		/// <summary>
		/// If the matching flag is on, a source of PerAux regular 3 with a destination of PerVca
		/// regular 2 gives "PerAuxRouteGain" on PerVca 2 with index 3. Otherwise the result is
		/// "FaderGain" on the VCA itself with index 0.
		/// </summary>
		private NetworkFunctionId GenerateId(RegularAndRegularity currentDisplayedRegular, RegularAndRegularity displayOwner, AssignerFunctionLocation location)
		{
			PriroraAssert.Assert(displayOwner.Regularity == AssignerRegularity.PerVca, "Vca control is only applicable for vca paths");
			if ((queryContMasterEnabled && currentDisplayedRegular.Regularity == AssignerRegularity.PerAux)
				|| (queryContBusEnabled && currentDisplayedRegular.Regularity == AssignerRegularity.PerStem))
			{
				return new NetworkFunctionId($"{sourcePath.Regularity}RouteGain", destPath.Regularity, destPath.Regular,
					sourcePath.Regular, location);
			}

			return new NetworkFunctionId("FaderGain", displayOwner.Regularity, displayOwner.Regular, 0, location);
		}

		private bool IsVcaQueryMode(AssignerRegularity nodeRegularity)
		{
			if (!Options.Options.HasVcaControl)
			{
				return false;
			}
			return nodeRegularity == AssignerRegularity.PerVca;
		}

		protected override FunctionId MapFunctionId(FunctionId functionIdFromGroup)
		{
			// The location is read before the null check so that every id built later keeps it,
			// falling back to Here.
			AssignerFunctionLocation location = (functionIdFromGroup as NetworkFunctionId)?.Location ?? AssignerFunctionLocation.Here;
			if (sourcePath == null || destPath == null)
			{
				return NoFunctionId;
			}

			string functionName = functionIdFromGroup.Name;
			// By default the result is moved onto the source path's regularity and regular,
			// keeping the incoming index.
			int index = functionIdFromGroup.Index, newRegular = sourcePath.Regular, newIndex = functionIdFromGroup.Index;
			AssignerRegularity newRegularity = sourcePath.Regularity;

			switch (functionIdFromGroup.Name)
			{
				case "QueryGainFunction()":
					if (IsVcaQueryMode(destPath.Regularity))
					{
						return GenerateId(sourcePath, destPath, location);
					}

					if (PRIRORA.UIConfig.PathRegularityConfig.HasPerBusLevelAsBusRoutingDest(destPath.Regularity))
					{
						functionName = "RouteGain";
					}
					else
					{
						// A destination without a per-bus level shows only that destination
						// regularity's colour function.
						return CommonTempestFunctionStore.GetColourFunctionId(ColourConstants.GetRegularityColour(destPath.Regularity));
					}

					break;
				case "QueryRouteInFunction()":

					if (PRIRORA.UIConfig.PathRegularityConfig.IsVca(destPath.Regularity))
					{
						functionName = "FaderGrouping";
						// ReplaceIndex, so the index later becomes the destination regular.
						newIndex = -1;
					}
					else
					{
						functionName = "RouteIn";
					}
					break;

				case "QueryPanLeftRightFunction()":
					if ( !PRIRORA.UIConfig.PathRegularityConfig.HasPerBusPanAsBusRoutingDest( destPath.Regularity ) )
					{
						return NoFunctionId;
					}
					functionName = "PanLeftRight";
					// ReplaceIndexAndPrefixName: for a destination of PerAux regular 4, this
					// yields "PerAuxPanLeftRight" on the source path with index 4.
					newIndex = -2;
					break;

				case "QueryPanWidthFunction()":
					if ( !PRIRORA.UIConfig.PathRegularityConfig.HasPerBusPanAsBusRoutingDest( destPath.Regularity ) )
					{
						return NoFunctionId;
					}
					functionName = "PanWidth";
					newIndex = -2;

					break;

				case "Colour.PanPage.QueryPanLeftRightFunction()":
				case "Colour.GainPage.QueryPanLeftRightFunction()":
				case "Colour.PanPage.QueryPanWidthFunction()":
				case "Colour.GainPage.QueryPanWidthFunction()":
					if ( !PRIRORA.UIConfig.PathRegularityConfig.HasPerBusPanAsBusRoutingDest( destPath.Regularity ) )
					{
						return NoFunctionId;
					}
					// These map to console regular 0 with index 0 and keep their names. As with
					// RouteIn and RouteGain, the change only takes effect if the check below does
					// not return the incoming id unchanged.
					newRegular = 0;
					newRegularity = AssignerRegularity.PerConsole;
					index = 0;
					break;
			}

			// An incoming id with a concrete regularity and regular, and no special index, is
			// returned as is. An incoming index of -1, -2 or -3 selects the same special handling
			// as the constants below.
			if (functionIdFromGroup.Regularity != AssignerRegularity.NotSet
				&& functionIdFromGroup.Regular != -1
				&& newIndex != -1 && newIndex != -2 && newIndex != -3)
			{
				// Non-special case
				return functionIdFromGroup;
			}

			if (newIndex == -1 || newIndex == -2)
			{
				index = destPath.Regular;
			}

			if (newIndex == -2 || newIndex == -3)
			{
				functionName = destPath.Regularity + functionName;
			}

			return functionIdFromGroup.CloneAndModify(functionName, newRegularity, newRegular, index);
		}

		private RegularAndRegularity sourcePath;
		private RegularAndRegularity destPath;
		/// <summary>
		/// These are static, so one VCA mode setting applies to every instance.
		/// </summary>
		private static bool queryContBusEnabled = false;
		private static bool queryContMasterEnabled = false;
		static bool vcaQueryModeControlsCreated = false;
		/// <summary>
		/// These are the sentinel values that MapFunctionId tests as literals. Its final lookup
		/// also treats -3 as "prefix the name only".
		/// </summary>
		public const int ReplaceIndex = -1;
		public const int ReplaceIndexAndPrefixName = -2;
		public const int PrefixName = -3;
		public const int ReplaceRegular = -1;
		public const AssignerRegularity ReplaceRegularity = AssignerRegularity.NotSet;
	}
}
