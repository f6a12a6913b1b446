using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	/// <summary>
	/// A function that manages the display of the output of a group of Effect functions.
	/// </summary>
	internal class ViewDatabaseEditor : AssignerFunction
	{
		/// <summary>
		/// Guarded by locking the set itself; adding the same group twice keeps one entry.
		/// </summary>
		private HashSet<EffectFunctionGroup> effectGroups = new HashSet<EffectFunctionGroup>();

		public ViewDatabaseEditor(string name,
				AssignerRegularity regularity, int regular, int index)
			: base(name, regularity, regular, index,
				DisplayAs.DisplayAsInt,
				new IntValueEventArgs(-1), // Initial process of -1 indicates no effect selected
				InputValidity.InputValid,
				OutputValidity.OutputValid,
				DisplayUnits.DisplayUnitsUnknown,
				LedColourType.NotSet, true)
		{
		}

		internal void PublishDatabase(EffectFunctionGroup group)
		{
			lock (this.effectGroups)
			{
				this.effectGroups.Add(group);
			}
		}

		/// <summary>
		/// Receives an input from user to drive effect.
		/// </summary>
		/// <param name="e">ValueEventArgs expected to be IntValueEventArgs</param>
		protected override void Input(ValueEventArgs e)
		{
			// When effect buttons are pressed
			IntValueEventArgs intValueEventArgs = e as IntValueEventArgs;
			// Values other than IntValueEventArgs are ignored without a trace.
			if (intValueEventArgs != null)
			{
				// Update all EffectFunctionGroups
				List<EffectFunctionGroup> wraperList;
				lock (this.effectGroups)
				{
					// Copies under the lock so DetachProcess runs unlocked and a PublishDatabase
					// during the loop cannot break enumeration.
					wraperList = this.effectGroups.ToList();
				}

				foreach (EffectFunctionGroup wraper in wraperList)
				{
					wraper.DetachProcess(intValueEventArgs.IntValue);
				}
			}
		}
	}
}
