/*
 * Forwards integer input to every SolutionSet registered through SortControl by calling
 * RebuildPlugin on each with the received value. Registration and reading share one lock on the
 * set, and input that is not an IntValueEventArgs is ignored.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	internal class ActivatorLoader : AssignerFunction
	{
		private HashSet<SolutionSet> solutionSets = new HashSet<SolutionSet>();

		public ActivatorLoader(string name, AssignerRegularity regularity, int regular, int displayId) : base(name, regularity, regular, displayId, DisplayAs.Number, new IntValueEventArgs(-1), InputValidity.RegulatedName, OutputValidity.RegulatedName, DisplayUnits.AssignedId, LedColourType.standard, true)
		{
		}

		internal void SortControl(SolutionSet set)
		{
			lock (this.solutionSets)
			{
				this.solutionSets.Add(set);
			}
		}

		protected override void Input(ValueEventArgs val)
		{
			IntValueEventArgs intValueEventArgs = val as IntValueEventArgs;
			if (intValueEventArgs != null)
			{
				List<SolutionSet> list;
				lock (this.solutionSets)
				{
					// Copying to a list means RebuildPlugin runs without the lock held, so
					// SortControl is not blocked while sets rebuild.
					list = this.solutionSets.ToList<SolutionSet>();
				}
				using (List<SolutionSet>.Enumerator enumerator = list.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						enumerator.Current.RebuildPlugin(intValueEventArgs.IntValue);
					}
				}
			}
		}
	}
}
