/*
 * Keeps one shared instance per prefix, location and channel, which caches DockingPaneScope and
 * Addin objects by FunctionId and tracks which single pane is selected. An
 * AutoEventAssignerControl, bound by name to prefix plus ".SelectedRegular", carries the selection
 * both ways. Incoming regularity and regular pairs select the matching pane, a pane's own
 * selection request sends its pair out, and each prepare request resends the current pair. When
 * another pane takes over, the previous one has AddDevice cleared, so at most one pane reached
 * through these paths keeps it set.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	public class ControlEventArgs
	{
		/// <summary>
		/// Shared instances keyed by prefix, location and channel text; access goes through
		/// SortReference under a lock on this dictionary.
		/// </summary>
		private readonly static Dictionary<string, ControlEventArgs> instances =
			new Dictionary<string, ControlEventArgs>();
		private readonly AutoEventAssignerControl selectionControl;

		private DockingPaneScope selected;
		/// <summary>
		/// Keyed by the 64-bit hash of a FunctionId built from the pane name, regularity, regular
		/// and function channel.
		/// </summary>
		private readonly Dictionary<ulong, DockingPaneScope> selectedFunctions =
			new Dictionary<ulong, DockingPaneScope>();
		private readonly Dictionary<ulong, Addin> highlightedFunctions =
			new Dictionary<ulong, Addin>();

		private readonly string prefix;
		private readonly AssignerFunctionLocation location;
		private readonly int channel;

		private ControlEventArgs(string prefix, AssignerFunctionLocation location, int channel)
		{
			this.prefix = prefix;
			this.location = location;
			this.channel = channel;
			selectionControl = new AutoEventAssignerControl("SelectionBlockCtrl",
				AssignerRegularity.InputIndex, 0, 0);
			selectionControl.DisplayChanged += new EventHandler<ValueEventArgs>(OnDisplayChanged);
			selectionControl.PrepareChanged += new EventHandler<PrepareEventArgs>(OnPrepare);
			Assigner.TheAssigner.AssignByName(selectionControl, prefix + ".SelectedRegular",
				AssignerRegularity.DSkCheColours, 0, channel, location);
		}

		private void OnPrepare(object sender, PrepareEventArgs args)
		{
			if (!(selected is null))
			{
				selectionControl.Send(
					new RegularityRegularValueEventArgs(selected.Regularity, selected.Regular));
			}
		}

		private void OnDisplayChanged(object sender, ValueEventArgs value)
		{
			if (value is RegularityRegularValueEventArgs args &&
				args.Regularity != AssignerRegularity.StringCode)
			{
				DockingPaneScope pane = GenerateDockingPane(
					args.Regularity, args.Regular, channel, true);
				if (selected != pane)
				{
					if (!(selected is null)) selected.AddDevice = false;
					selected = pane;
				}
			}
		}

		public DockingPaneScope GenerateDockingPane(
			AssignerRegularity regularity, int regular, int functionChannel,
			bool select)
		{
			// The name uses this instance's channel, while the FunctionId also carries
			// functionChannel, so panes differ by regularity, regular and function channel under
			// one name.
			string pk = new System.Text.StringBuilder("Selected(")
				.Append(prefix).Append(',')
				.Append(location.ToString()).Append(',')
				.Append(channel).Append(')').ToString();
			FunctionId fId = new FunctionId(pk, regularity, regular, functionChannel);
			ulong key = fId.HashU64;
			// A pane is created on first request and reused afterwards, with its selection
			// requests routed to OnSelectionRequested.
			if (!selectedFunctions.ContainsKey(key))
			{
				DockingPaneScope p = new DockingPaneScope(pk,
					regular, regularity, functionChannel, select,
					false, LedColourType.None);
				p.rootVersion += new DirectoryInvokerServerLayout(OnSelectionRequested);
				selectedFunctions.Add(key, p);
			}
			// Only sets AddDevice; clearing the previously selected pane and updating selected is
			// left to the caller, as OnDisplayChanged does.
			if (select) selectedFunctions[key].AddDevice = true;
			return selectedFunctions[key];
		}

		public Addin DisableWindow(AssignerRegularity regularity,
		  int regular, int functionChannel)
		{
			string pk = new System.Text.StringBuilder("Highlighted(")
				.Append(prefix).Append(',')
				.Append(location.ToString()).Append(',')
				.Append(channel).Append(')').ToString();
			FunctionId fId = new FunctionId(pk, regularity, regular, functionChannel);
			ulong key = fId.HashU64;
			if (!highlightedFunctions.ContainsKey(key))
			{
				Addin p = new Addin(pk, regular, regularity, functionChannel);
				highlightedFunctions.Add(key, p);
			}
			return highlightedFunctions[key];
		}

		/// <summary>
		/// Always returns true, and a deselect request (isSelected false) changes nothing.
		/// </summary>
		private bool OnSelectionRequested(DockingPaneScope pane, bool isSelected)
		{
			if (isSelected)
			{
				if (selected != pane)
				{
					if (!(selected is null)) selected.AddDevice = false;
					selected = pane;
				}
				selectionControl.Send(
					new RegularityRegularValueEventArgs(
						pane.Regularity, pane.Regular));
			}
			return true;
		}

		public static ControlEventArgs SortReference(
		  string prefix, AssignerFunctionLocation location, int channel)
		{
			string key = new System.Text.StringBuilder(prefix)
				.Append(location)
				.Append(channel)
				.ToString();
			ControlEventArgs p = null;
			lock (instances)
			{
				// Created inside the lock, so concurrent callers with the same key get the same
				// instance.
				if (!instances.TryGetValue(key, out p))
				{
					p = new ControlEventArgs(prefix, location, channel);
					instances.Add(key, p);
				}
			}
			return p;
		}

		public static DockingPaneScope GenerateDockingPane(
			string prefix, AssignerRegularity regularity, int regular, int channel,
		  AssignerFunctionLocation location)
		{
			ControlEventArgs layer = SortReference(prefix, location, channel);
			// These static lookups pass select false, so fetching a pane never changes the
			// selection.
			return layer.GenerateDockingPane(regularity, regular, channel, false);
		}

		public static Addin DisableWindow(
		  string prefix, AssignerRegularity regularity, int regular, int channel,
		  AssignerFunctionLocation location)
		{
			ControlEventArgs layer = SortReference(prefix, location, channel);
			return layer.DisableWindow(regularity, regular, channel);
		}
	}
}
