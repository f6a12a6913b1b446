/*
 * Builds menu branches of fader gain items, one branch per path type in a static list that is
 * fixed once from console option flags. SplitIcon rebuilds every branch from the path number map
 * viewer's visible display numbers and stores a branch only when it received at least one item.
 * ReplaceToolbox then returns the stored non-empty branches in the static list's order.
 * EditSelection has the label monitor watch the same path types, and their labels become item
 * names, with the display number as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
	internal sealed class PluginTreeLineContext : ConditionServiceLineContext
	{
		#region Constants

		/// <summary>
		/// Passed with the visible display numbers to FragmentNodeItems whenever a branch is
		/// stored.
		/// </summary>
		public const Int32 lastTimer = 12;
		#endregion

		#region Readonly and Static Fields

		private static readonly AssignerRegularity[] nextNode;
		
		/// <summary>
		/// Runs once for the type, so option flags that change later do not alter the list. Dry
		/// variants are interleaved after their wet types only when HasDryPaths is set, and Dca is
		/// always last.
		/// </summary>
		static PluginTreeLineContext()
		{
			List<AssignerRegularity> stockList;
			if (!Options.Options.HasDryPaths)
			{
				stockList = new List<AssignerRegularity> { AssignerRegularity.InputChan, AssignerRegularity.Bus, AssignerRegularity.BusOut, AssignerRegularity.MatrixOut };
			}
			else
			{
				stockList = new List<AssignerRegularity> { AssignerRegularity.InputChan, AssignerRegularity.InputDry, AssignerRegularity.Bus, AssignerRegularity.BusDry, AssignerRegularity.BusOut, AssignerRegularity.BusOutDry, AssignerRegularity.MatrixOut, AssignerRegularity.MatrixOutDry };
			}
			// Refers to the same list as stockList rather than a copy, so the additions below go
			// into that list.
			List<AssignerRegularity> whitelistMenuItems = stockList;
			if (Options.Options.HasMatrices)
				whitelistMenuItems.Add(AssignerRegularity.MatrixIn);
			if (Options.Options.HasTalkbackPaths)
				whitelistMenuItems.Add(AssignerRegularity.TalkbackIn);
			if (Options.Options.HasSoloBussesAndChans)
				whitelistMenuItems.Add(AssignerRegularity.SoloBus);
			if (Options.Options.HasTrackBusPaths)
				whitelistMenuItems.Add(AssignerRegularity.TrackBus);
			if (Options.Options.HasMixMinusPaths)
				whitelistMenuItems.Add(AssignerRegularity.MixMinusBus);
			whitelistMenuItems.Add(AssignerRegularity.Dca);
			nextNode = whitelistMenuItems.ToArray();
		}

		#endregion

		#region Private Variables

		/// <summary>
		/// Holds the last stored branch for each path type; only UncheckIcon writes entries.
		/// </summary>
		private Dictionary<AssignerRegularity, MenuListNode> cancelEnabled = new Dictionary<AssignerRegularity, MenuListNode>();

		#endregion

		#region Public Functions

		public PluginTreeLineContext()
		{
		}

		public void EditSelection()
		{
			PathLabelsMonitor.MonitorRegularities(nextNode);
		}

		#endregion

		#region Private Static Functions

		/// <summary>
		/// Returns the monitored label, or else the display number in invariant culture; for
		/// example, 7 becomes "7".
		/// </summary>
		private static String BatchBuildDisk(AssignerRegularity captionID, Int32 firstAddress, Int32 rootLog)
		{
			return PathLabelsMonitor.GetPathLabel(captionID, firstAddress) ?? rootLog.ToString(CultureInfo.InvariantCulture);
		}

		#endregion

		#region Menu Functions

		public List<MenuListNode> ReplaceToolbox()
		{
			List<MenuListNode> toolboxNodes = new List<MenuListNode>();
			foreach (AssignerRegularity visualEntity in nextNode)
			{
				// Skips path types that were never built or whose stored branch has no children.
				if (cancelEnabled.TryGetValue(visualEntity, out MenuListNode node) && node.ReadOnlyChildren.Count > 0)
				{
					toolboxNodes.Add(node);
				}
			}
			return toolboxNodes;
		}

		public void SplitIcon()
		{
			foreach (AssignerRegularity item in nextNode)
			{
				UncheckIcon(item);
			}
		}

		private void UncheckIcon(AssignerRegularity captionID)
		{
			// Ignores path types outside the static list.
			if (!nextNode.Contains(captionID))
				return;
			
			cancelEnabled = cancelEnabled ?? new Dictionary<AssignerRegularity, MenuListNode>();
			MenuListNode routeMenuItem = ConditionServiceLineContext.RegisterTextFile(AssignerRegularityHelper.LongLabel(captionID));

			Dictionary<Int32, Int32> actionRating = PathNumMapViewer.TheViewer.GetDisplayToRegular(captionID);
			IReadOnlyList<Int32> logViewerInputLog = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(captionID);

			// Walks display positions 1 to the visible-number list's Count. A visible number
			// missing from the map would throw.
			for (Int32 topicTable = logViewerInputLog.Count, itemTable = 1; itemTable <= topicTable; ++itemTable)
			{
				Int32 logDir = logViewerInputLog[itemTable - 1];
				Int32 dynamicSource = actionRating[logDir];
				String labelConnection = BatchBuildDisk(captionID, dynamicSource, logDir);
				// For a path type without a fader, no item is added, so the branch ends up removed
				// below.
				if (PathRegularityConfig.HasFader(captionID))
				{
					// The item targets the regular number from the map, while the fallback label
					// uses the display number.
					SoftKeyFunctionMenuItem globalActions = new SoftKeyFunctionMenuItem(labelConnection, "FaderGain", captionID, dynamicSource, 0, AssignerFunctionLocation.AddressLoop, true, labelConnection);
					routeMenuItem.AddChild(new FunctionMenuListNode(globalActions));
				}
			}

			// Only branches that received at least one fader item are stored; an empty build
			// removes any entry from an earlier build.
			if (routeMenuItem.HasSubMenu)
			{
				cancelEnabled[captionID] = routeMenuItem.FragmentNodeItems(logViewerInputLog, lastTimer);
			}
			else
			{
				cancelEnabled.Remove(captionID);
			}
		}
		#endregion
	}
}
