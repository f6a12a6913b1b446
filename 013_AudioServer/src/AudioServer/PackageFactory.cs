/*
 * Stores a pair of graph identifiers as an integer list and calls target.DeployCommand on each
 * hardware update. The pair can be tested for membership, pushed with a new graph, stripped of a
 * graph, or stepped through a fixed preset cycle.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace AudioServer
{
	internal class PackageFactory : GenericFunction
	{
		public PackageFactory(string name, AssignerRegularity regularity, int channel,
			int slot, FormSet target, AutoSection autoSection, bool useAlternateDefault = false) : base(useAlternateDefault ? alternateDefaultValue : defaultValue, false)
		{
			this.target = target;

			SetFunctions(new NoGenericAssignerFunction(name, regularity, channel, 
				slot, this), new SnapshotStorageGenericStorage(this, autoSection), 
				new LinkToMasterSlaveGenericGrouping(this));
		}

		private readonly FormSet target;

		private static readonly IntListValueEventArgs defaultValue =
			new IntListValueEventArgs(new List<int> { 2, 1 });

		/// <summary>
		/// Returns a copy of the stored pair, or {0, 0} when the value isn't a two-element integer
		/// list, so callers never index out of range.
		/// </summary>
		private List<int> CurrentGraphs
		{
			get
			{
				IntListValueEventArgs current = CurrentValue as IntListValueEventArgs;
				return current?.IntListValue == null || current.IntListValue.Count != 2
					? new List<int> { 0, 0 }
					: current.IntListValue.ToList();
			}
		}
		
		private static readonly IntListValueEventArgs alternateDefaultValue =
			new IntListValueEventArgs(new List<int> { 0, 3 });

		private static readonly IntListValueEventArgs[] presets =
		{
			new IntListValueEventArgs(new List<int> { 0, 3 }),
			new IntListValueEventArgs(new List<int> { 0, 1 }),
			new IntListValueEventArgs(new List<int> { 0, 2 }),
			new IntListValueEventArgs(new List<int> { 3, 1 }),
			new IntListValueEventArgs(new List<int> { 3, 2 }),
			new IntListValueEventArgs(new List<int> { 2, 1 }),
		};

		public bool RegisterMemory(TfAnalyserGraph graph) =>
			CurrentGraphs != null && CurrentGraphs.Any(value => (int)graph == value);

		/// <summary>
		/// Drops the first entry and appends the new graph: {2, 1} with graph 3 becomes {1, 3}.
		/// </summary>
		public void AttachPackage(TfAnalyserGraph graph)
		{
			List<int> graphs = CurrentGraphs;
			if (graphs == null)
			{
				return;
			}

			SetValue(new IntListValueEventArgs(new List<int>
			{
				graphs[1],
				(int)graph
			}));
		}

		/// <summary>
		/// Puts 0 in the first slot and keeps any surviving graph in the second. From {2, 1},
		/// removing 1 gives {0, 2} and removing 2 gives {0, 1}; a graph not in the pair leaves it
		/// unchanged.
		/// </summary>
		public void RemoveSelection(TfAnalyserGraph graph)
		{
			List<int> graphs = CurrentGraphs;
			if (graphs == null)
			{
				return;
			}

			int graphValue = (int)graph;
			SetValue(new IntListValueEventArgs(new List<int>
			{
				graphs[0] == graphValue || graphs[1] == graphValue 
					? 0
					: graphs[0],
				graphs[1] == graphValue 
					? graphs[0]
					: graphs[1]
			}));
		}

		/// <summary>
		/// Matches a preset in either order, so {1, 2} finds index 5. A pair with no match reports
		/// index 0.
		/// </summary>
		private int FindPresetIndex()
		{
			List<int> graphs = CurrentGraphs;
			if (graphs?.Count == 2)
			{
				for (int index = 0; index < presets.Length; index++)
				{
					List<int> preset = presets[index].IntListValue.ToList();
					if ((graphs[0] == preset[0] && graphs[1] == preset[1]) ||
						(graphs[0] == preset[1] && graphs[1] == preset[0]))
					{
						return index;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Steps to the next preset and wraps around: the default {2, 1} at index 5 goes to index
		/// 0, {0, 3}.
		/// </summary>
		public void IncreaseDeployment()
		{
			int next = FindPresetIndex() + 1;
			if (next >= presets.Length)
			{
				next = 0;
			}
			SetValue(presets[next]);
		}

		protected override void UpdateHardware() => target.DeployCommand();
	}
}
