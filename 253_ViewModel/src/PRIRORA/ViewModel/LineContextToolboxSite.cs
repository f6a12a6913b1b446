/*
 * Builds and maintains a "Path Select" menu tree with one submenu per configured regularity, each
 * listing that regularity's visible paths by label. The constructor subscribes to path label
 * changes and path number map changes through batchers, so bursts of events are handled together.
 * Map changes rebuild the affected submenus, while label changes only update the text of submenus
 * already built, and either batch then raises parentQuery. Callers call FindContext to start
 * monitoring and build every submenu, then OrderAssembly to collect the non-empty submenus under
 * one root.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.Assigner.Routing;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

using static PRIRORA.ViewModel.PathAssignmentMenu;
using PRIRORA.ViewModel.MenuLists;

using MenuItem = PRIRORA.UIFramework.MenuListNode;

namespace PRIRORA.ViewModel
{
	internal class LineContextToolboxSite: DeviceTableToolboxSite
	{
		/// <summary>
		/// The regularities this site serves; ReduceWindow ignores any other regularity, so events
		/// for unrelated regularities change nothing.
		/// </summary>
		private readonly AssignerRegularity[] currentKeywords;

		public static readonly MenuItem queryHeader = new PathAssignmentMenuListNode(
			new MiscAssignerArgs.PathAssignmentMenuItem("None", 0, 0, 0, "")
		);
		private static readonly SeverityTraceSource timerMap
			= new SeverityTraceSource("PathAssignmentMenuBuilder");

		public const int nodeLength = 12;

		/// <summary>
		/// Batch interval passed to both batchers.
		/// </summary>
		private const int nextReason = 500;

		/// <summary>
		/// Built submenu per regularity, as returned by FragmentNodeItems; written by ReduceWindow
		/// and read by RegisterOutline and OrderAssembly.
		/// </summary>
		private readonly Dictionary<AssignerRegularity, MenuItem> firstUserData
			= new Dictionary<AssignerRegularity, MenuItem>();

		public LineContextToolboxSite (AssignerRegularity[] queryHeader): base()
		{
			this.currentKeywords=queryHeader;
			this.IncreaseStream();
			this.ProcessSymbol();
		}

		/// <remarks>
		/// Monitors the regularities to receive updates on their path labels.
		/// </remarks>
		public void FindContext ()
		{
			// Starts label monitoring for all served regularities, then builds every submenu.
			PathLabelsMonitor.MonitorRegularities(currentKeywords);
			this.OrderDevice();
		}

		public void OrderDevice ()
		{
			foreach(AssignerRegularity queryHeader in this.currentKeywords)
			{
				this.ReduceWindow(queryHeader);
			}
		}

		/// <remarks>
		/// Distincts regularities.
		/// </remarks>
		private void ResolveTreeNode(AssignerRegularity[] queryHeader)
		{
			// One batch can hold several map changes for the same regularity, so each is rebuilt
			// once; for example [A, B, A] rebuilds A and B while the trace reports 3 changes.
			var currentKeywords = queryHeader.Distinct().ToArray();

			if (timerMap.Switch.ShouldTrace(TraceEventType.Information))
			{
				timerMap.TraceEvent (TraceEventType.Information, 0,
					"Handling {0} batched path number map changes across regularities: {1}.",
					queryHeader.Length, currentKeywords.AsString());
			}

			foreach(AssignerRegularity regularity in currentKeywords)
			{
				this.ReduceWindow(regularity);
			}

			// Raised once per batch, after all rebuilds are done.
			this.FreeNetwork ();
		}

		private void ProcessSymbol()
		{
			string timerName = this.GetType().Name + ".PathNumberMapChange";
			var queryHeader = new Batcher<AssignerRegularity>(
				timerName, timerMap,
				this.ResolveTreeNode, nextReason);
			
			PathNumMapViewModel.Instance.MapChanged
				+= (d, e) =>
				{
					// Only the regularity is queued; the other event data is not used.
					queryHeader.AddData(e.Regularity);
				};
		}
		
		private void IncreaseStream()
		{
			string timerName = this.GetType().Name + ".PathLabelChange";
			var queryHeader = new Batcher<PathSpecifierEventArgs>(
				timerName, timerMap,
				this.GenerateActivity, nextReason);
			
			PathLabelsMonitor.PathLabelChanged
				+= (d, e) =>
				{
					queryHeader.AddData(e);
				};
		}

		private void RegisterOutline(AssignerRegularity queryHeader, int currentKeywords)
		{
			string str = PathLabelsMonitor.GetPathLabel(queryHeader, currentKeywords);
			// A label change for a regularity whose submenu has not been built yet is dropped.
			if(this.firstUserData.TryGetValue(queryHeader, out var menuItem))
			{
				menuItem.UpdatePathSelectContextDisplay(currentKeywords, str);
			}
		}

		private string TestMemory(AssignerRegularity queryHeader, int currentKeywords, int firstUserData)
		{
			// Falls back to the display number in invariant culture, so display 3 with no label
			// gives "3".
			return PathLabelsMonitor.GetPathLabel(queryHeader, currentKeywords)
				?? (firstUserData.ToString(CultureInfo.InvariantCulture));
		}

		private void ReduceWindow(AssignerRegularity queryHeader)
		{
			if (!this.currentKeywords.Contains(queryHeader))
			{
				return;
			}

			// A fresh node is built on every call; the stored submenu for this regularity is
			// replaced at the end rather than edited in place.
			MenuItem menuItem = DeviceTableToolboxSite.ToggleDomain(queryHeader.LongLabel());
			var data = PathNumMapViewer.TheViewer.GetDisplayToRegular(queryHeader);
			var visiblePathsDisplay = PathNumMapViewer.TheViewer
								.GetVisibleDisplayNumbers(queryHeader);
			var visiblePathsRegular = visiblePathsDisplay.Count();
			for (int regularNumber = 1; regularNumber <= visiblePathsRegular; regularNumber++)
			{
				// Walks the visible display numbers in order; hidden paths are not listed.
				int display = visiblePathsDisplay[regularNumber - 1];
				// The display number is mapped to its regular number, which the menu item and the
				// label lookup use, while the label fallback shows the display number.
				int regular = data[display];
				MiscAssignerArgs.PathAssignmentMenuItem item =
					new MiscAssignerArgs.PathAssignmentMenuItem(
						this.TestMemory(queryHeader, regular, display),
						queryHeader, regular, 0, "");

				menuItem.AddChild((MenuItem)new PathAssignmentMenuListNode(item));
			}

			this.firstUserData[queryHeader] =
				menuItem.FragmentNodeItems (
					visiblePathsDisplay,
					nodeLength);
		}

		public MenuItem OrderAssembly()
		{
			MenuItem root = DeviceTableToolboxSite.ToggleDomain("Path Select");
			foreach(var queryHeader in this.currentKeywords)
			{
				// Empty submenus are left out, and submenus appear in the order of the
				// constructor's array.
				if(this.firstUserData.TryGetValue(queryHeader, out var menuItem)
					&& menuItem.ReadOnlyChildren.Count > 0)
				{
					root.AddChild(menuItem);
				}
			}
			return root;
		}

		private void GenerateActivity(PathSpecifierEventArgs[] queryHeader)
		{
			timerMap.TraceEvent(TraceEventType.Information, 0,
								"Handling {0} batched path label changes.", queryHeader.Length);

			foreach(var e in queryHeader)
			{
				this.RegisterOutline(e.Regularity, e.Regular);
			}

			this.FreeNetwork();
		}

		public event EventHandler parentQuery;

		private void FreeNetwork ()
		{
			// The handler is read once into a local, so a subscriber removed between the check and
			// the call cannot cause a call on null.
			if (this.parentQuery is EventHandler h)
			{
				h (this, EventArgs.Empty);
			}
		}
	}
}
