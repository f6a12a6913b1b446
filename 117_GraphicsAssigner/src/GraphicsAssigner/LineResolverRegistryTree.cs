/*
 * Keeps one resolver per name, location and instance. Each resolver holds the selection for a
 * group of functions and creates and caches one selected function and one highlighted function per
 * regular. The selection is mirrored through an assigner control bound to name.SelectedRegular. A
 * selection arriving from that control marks the matching function selected and clears the
 * previous one. A function that reports itself selected does the same and also sends its
 * regularity and regular back out through the control, whose prepare event resends the current
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	public class LineResolverRegistryTree
	{
		/// <summary>
		/// Shared by all resolvers. Only QuoteSymbol touches it, and it does so under its own lock.
		/// </summary>
		private static readonly Dictionary<string, LineResolverRegistryTree> Instances =
			new Dictionary<string, LineResolverRegistryTree>();

		private AutoEventAssignerControl selectionControl;
		private CommandStreamRegistryTree selected;
		private string name;
		private AssignerFunctionLocation location;
		private int instance;
		/// <summary>
		/// Keyed by the 64-bit hash of the FunctionId, so each regularity, regular and instance
		/// maps to one cached function.
		/// </summary>
		private Dictionary<UInt64, CommandStreamRegistryTree> selectedFunctions = new Dictionary<ulong, CommandStreamRegistryTree>();
		private Dictionary<UInt64, CommandSerializerRegistryTree> highlightedFunctions = new Dictionary<ulong, CommandSerializerRegistryTree>();

		private LineResolverRegistryTree(string name, AssignerFunctionLocation location, int instance)
		{
			this.name = name;
			this.location = location;
			this.instance = instance;
			selectionControl = new AutoEventAssignerControl("SelectionBlockCtrl", AssignerRegularity.PerMatrixPaths, 0, 0);
			selectionControl.DisplayChanged += OnSelectionChanged;
			selectionControl.PrepareChanged += OnPrepare;
			Assigner.TheAssigner.AssignByName(selectionControl, name + ".SelectedRegular",
				AssignerRegularity.RegularityRulesConnection, 0, instance, location);
		}

		/// <summary>
		/// Nothing is sent until something has been selected.
		/// </summary>
		private void OnPrepare(object sender, PrepareEventArgs e)
		{
			if (selected == null) return;

			selectionControl.Send(new RegularityRegularValueEventArgs(selected.Regularity,
				selected.Regular));
		}

		private void OnSelectionChanged(object sender, ValueEventArgs e)
		{
			var args = e as RegularityRegularValueEventArgs;
			// Unknown selections are ignored and leave the current one in place. The selection is
			// not sent back out.
			if (args != null && args.Regularity != AssignerRegularity.Unknown)
			{
				var function = DisconnectDialog(args.Regularity, args.Regular, instance, true);
				if (selected != function)
				{
					if (selected != null)
					{
						selected.nodeHeaderAndchildUrl = false;
					}
					selected = function;
				}
			}
		}

		public CommandStreamRegistryTree DisconnectDialog(AssignerRegularity regularity, int regular,
			int functionInstance,
			bool isSelected)
		{
			// The function name uses the resolver's own instance, while the id uses
			// functionInstance. Functions of one resolver therefore share a name and differ by
			// regularity, regular and instance.
			var functionName =
				new StringBuilder("Selected(").Append(name).Append(',').Append(location.ToString()).Append(',')
					.Append(instance).Append(')').ToString();
			var id = new FunctionId(functionName, regularity, regular, functionInstance);
			var hash = id.HashU64;
			if (!selectedFunctions.ContainsKey(hash))
			{
				var function = new CommandStreamRegistryTree(functionName, regular, regularity, functionInstance, isSelected, false);
				function.previousSyncObject += OnFunctionSelected;
				selectedFunctions.Add(hash, function);
			}

			// The flag is only ever set here, never cleared. A call with isSelected false returns
			// the cached function unchanged.
			if (isSelected) selectedFunctions[hash].nodeHeaderAndchildUrl = true;
			return selectedFunctions[hash];
		}

		public CommandSerializerRegistryTree SortForm(AssignerRegularity regularity, int regular,
			int functionInstance)
		{
			var functionName =
				new StringBuilder("Highlighted(").Append(name).Append(',').Append(location.ToString())
					.Append(',').Append(instance).Append(')').ToString();
			var id = new FunctionId(functionName, regularity, regular, functionInstance);
			var hash = id.HashU64;
			if (!highlightedFunctions.ContainsKey(hash))
			{
				var function = new CommandSerializerRegistryTree(functionName, regular, regularity, functionInstance);
				highlightedFunctions.Add(hash, function);
			}
			return highlightedFunctions[hash];
		}

		/// <summary>
		/// A deselection report is ignored. A selection is sent out even when the function was
		/// already the selected one, and the method always returns true.
		/// </summary>
		private bool OnFunctionSelected(CommandStreamRegistryTree function, bool isSelected)
		{
			if (isSelected)
			{
				if (selected != function)
				{
					if (selected != null)
					{
						selected.nodeHeaderAndchildUrl = false;
					}
					selected = function;
				}
				selectionControl.Send(new RegularityRegularValueEventArgs(function.Regularity,
					function.Regular));
			}
			return true;
		}

		public static LineResolverRegistryTree QuoteSymbol(string name, AssignerFunctionLocation location,
			int instance)
		{
			// The key is the three values joined with no separator.
			var key = new StringBuilder(name).Append(location).Append(instance).ToString();
			LineResolverRegistryTree resolver = null;
			lock (Instances)
			{
				if (!Instances.TryGetValue(key, out resolver))
				{
					resolver = new LineResolverRegistryTree(name, location, instance);
					Instances.Add(key, resolver);
				}
			}
			return resolver;
		}

		/// <summary>
		/// The resolver's instance is also used as the function instance, and the function is
		/// fetched without marking it selected.
		/// </summary>
		public static CommandStreamRegistryTree DisconnectDialog(string name, AssignerRegularity regularity,
			int regular,
			int instance, AssignerFunctionLocation location)
		{
			return QuoteSymbol(name, location, instance)
				.DisconnectDialog(regularity, regular, instance, false);
		}

		public static CommandSerializerRegistryTree SortForm(string name, AssignerRegularity regularity,
			int regular,
			int instance, AssignerFunctionLocation location)
		{
			return QuoteSymbol(name, location, instance).SortForm(regularity, regular, instance);
		}
	}
}
