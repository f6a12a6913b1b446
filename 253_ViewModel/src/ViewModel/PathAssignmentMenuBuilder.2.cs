/*
 * Builds and keeps one Path Select submenu per configured regularity. Submenus are rebuilt when
 * path number maps change, and their entries are relabelled when path labels change. Both kinds of
 * change are collected by Batchers, and each handler processes a whole batch before raising
 * MenusChanged once. The constructor only subscribes. Initialize must be called to start label
 * monitoring and build the first menus. BuildPathSelectMenu assembles a new top-level node from
 * the stored menus that have children.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.PathAssignmentMenu;

namespace ViewModel
{
	internal class PathAssignmentMenuBuilder : ConditionEditorReferenceToken
	{
		/// <summary>
		/// Only these regularities are ever built or shown, and RebuildPathSelectMenu ignores any
		/// other.
		/// </summary>
		readonly AssignerRegularity[] regularities;

		public const int MaxFragmentSize = 12; // enough for every path specifier display to be filled (if it exists)

		/// <summary>
		/// Delay passed to both Batchers.
		/// </summary>
		const int batchDelay = 500;

		/// <summary>
		/// Shared placeholder destination named None, with regular path 0 on StreamA.
		/// </summary>
		public static readonly MenuListNode NoneNode = new PathAssignmentDestMenuListNode(new PathAssignmentDestMenuItem("None", AssignerRegularity.StreamA, 0, 0));

		/// <summary>
		/// Latest fragmented submenu per regularity, replaced on each rebuild.
		/// </summary>
		private readonly Dictionary<AssignerRegularity, MenuListNode> pathSelectMenus = new Dictionary<AssignerRegularity, MenuListNode>();

		static readonly SeverityTraceSource trace = new SeverityTraceSource("PathAssignmentMenuBuilder");

		public PathAssignmentMenuBuilder(AssignerRegularity[] regularities)
		{
			this.regularities = regularities;
			SubscribeToPathLabelChanges();
			SubscribeToPathNumberMapChanges();
		}

		public void Initialize()
		{
			PathLabelsMonitor.MonitorRegularities(regularities);
			// Does not raise MenusChanged by itself.
			RebuildAll();
		}

		public void RebuildAll()
		{
			foreach (AssignerRegularity regularity in regularities)
			{
				RebuildPathSelectMenu(regularity);
			}
		}

		void OnPathNumberMapsChanged(AssignerRegularity[] changedRegularities)
		{
			// A batch can repeat a regularity, and Distinct rebuilds each one only once. For
			// example, [A, B, A] rebuilds A and B, while the trace reports 3 changes.
			AssignerRegularity[] collection = changedRegularities.Distinct().ToArray();

			if (trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
				trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Handling {0} batched path number map changes across regularities: {1}.", changedRegularities.Length,
						 EnumerableExtensions.AsString(collection, false, true));

			foreach (AssignerRegularity regularity in collection)
			{
				RebuildPathSelectMenu(regularity);
			}

			RaiseMenusChanged();
		}

		void SubscribeToPathNumberMapChanges()
		{
			var batcher = new Batcher<AssignerRegularity>(GetType().Name + ".PathNumberMapChange", trace, OnPathNumberMapsChanged, batchDelay);
			// Only the regularity of each map change is batched, and the lambda keeps the batcher
			// referenced.
			PathNumMapViewModel.Instance.MapChanged += (_, __) => batcher.AddData(__.Regularity);
		}

		void SubscribeToPathLabelChanges()
		{
			var batcher = new Batcher<PathSpecifierEventArgs>(GetType().Name + ".PathLabelChange", trace, OnPathLabelsChanged, batchDelay);
			PathLabelsMonitor.PathLabelChanged += (_, __) => batcher.AddData(__);
		}

		void UpdatePathLabel(AssignerRegularity regularity, int regular)
		{
			// A null label is passed on as is here, unlike the numeric fallback in GetPathLabel.
			string regularLabel = PathLabelsMonitor.GetPathLabel(regularity, regular);

			MenuListNode regularList;
			// Regularities with no built menu are skipped.
			if (pathSelectMenus.TryGetValue(regularity, out regularList))
			{
				regularList.UpdatePathSelectContextDisplay(regular, regularLabel);
			}
		}

		string GetPathLabel(AssignerRegularity regularity, int regular, int displayNumber)
		{
			// Falls back to the display number in invariant culture; for example, display 7 gives
			// "7".
			return PathLabelsMonitor.GetPathLabel(regularity, regular) ?? displayNumber.ToString(CultureInfo.InvariantCulture);
		}

		void RebuildPathSelectMenu(AssignerRegularity regularity)
		{
			if (!regularities.Contains(regularity))
				return;

			// For these sources the method returns without touching pathSelectMenus.
			if (!PathRegularityConfig.HasToneIdTbInject(regularity)
				|| PathRegularityConfig.IsTalkback(regularity) || PathRegularityConfig.IsIdent(regularity) || PathRegularityConfig.IsTone(regularity))
				return; // No path select for these sources

			MenuListNode regularNode = SaveIcon(regularity.LongLabel());

			var nameSpace = PathNumMapViewer.TheViewer;
			// Every visible display number must be a key in table, or the lookup below throws
			// KeyNotFoundException.
			Dictionary<int, int> table = nameSpace.GetDisplayToRegular(regularity);
			IReadOnlyList<int> visibleDisplayNumbers = nameSpace.GetVisibleDisplayNumbers(regularity);

			// Loop runs over the count of the visible display numbers it reads.
			int displaysLength = visibleDisplayNumbers.Count, displayIndex = 1; // 1-based.
			while (displayIndex <= displaysLength)
			{
				int displayPathNumber = visibleDisplayNumbers[displayIndex - 1];
				int regularPathNumber = table[displayPathNumber];
				// The entry targets the regular path number, and the display number is used only
				// for the fallback label.
				var menuItem = new PathAssignmentDestMenuItem(GetPathLabel(regularity, regularPathNumber, displayPathNumber),
					regularity, regularPathNumber, 0);

				regularNode.AddChild(new PathAssignmentDestMenuListNode(menuItem));
				++displayIndex;
			}

			// Stores the output of FragmentNodeItems with MaxFragmentSize in place of any earlier
			// menu for this regularity.
			pathSelectMenus[regularity] = regularNode.FragmentNodeItems(visibleDisplayNumbers, MaxFragmentSize);
		}

		public MenuListNode BuildPathSelectMenu()
		{
			MenuListNode toReturn = SaveIcon("Path Select");

			foreach (AssignerRegularity regular in regularities)
			{
				MenuListNode pathSelect;
				// Regularities with no menu, or with a menu that has no children, are left out.
				if (pathSelectMenus.TryGetValue(regular, out pathSelect) && pathSelect.ReadOnlyChildren.Count > 0)
				{
					toReturn.AddChild(pathSelect);
				}
			}

			return toReturn;
		}

		void OnPathLabelsChanged(PathSpecifierEventArgs[] labelArgs)
		{
			trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Handling {0} batched path label changes.", labelArgs.Length);

			foreach (var labelArg in labelArgs)
			{
				UpdatePathLabel(labelArg.Regularity, labelArg.Regular);
			}

			RaiseMenusChanged();
		}

		public event EventHandler MenusChanged;

		void RaiseMenusChanged()
		{
			MenusChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
