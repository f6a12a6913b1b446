/*
 * Defines two assignable functions tied to a ConfigQueue. The first is real-valued, uses a
 * FileToken knob, and toggles the queue's domain on each hardware update. The second is a boolean
 * switch with no hardware effect, and it is disabled on slave regularities. When a suffix is
 * given, both build their legends the same way. Both then register an assigner, snapshot storage
 * in the queue's HideDevice.AutoSection and a grouping through SetFunctions.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class ActivatorInvoker : RealGenericFunction
	{
		private readonly ConfigQueue owner;
		public ActivatorInvoker(string name, AssignerRegularity regularity, int blockNumber, int subIndex,
			ConfigQueue owner, double initialValue, double minValue, double maxValue,
			bool offsetRelative, string legendSuffix = null)
			: base(new RealValueEventArgs(initialValue), minValue, maxValue)
		{
			this.owner = owner;

			string[] legends = StandardLegends.FxTempoDelayLegends; 
			// With a suffix the result has one more entry than the source: the unsuffixed first
			// legend stays at index 0, and every legend, the first included, follows with the
			// suffix appended.
			if (legendSuffix != null)
			{
				string[] suffixedLegends = new string[legends.Length + 1];
				suffixedLegends[0] = legends[0];
				for (int index = 0; index < legends.Length; index++)
				{
					suffixedLegends[index + 1] = legends[index] + legendSuffix;
				}
				legends = suffixedLegends;
			}

			MasterSlaveGenericGrouping grouping;
			// Chooses how this value follows a master: as an offset relative to it, or linked
			// directly to it.
			if (offsetRelative)
			{
				grouping = new OffsetRelativeMasterSlaveGenericGrouping(this);
			}
			else
			{
				grouping = new LinkToMasterSlaveGenericGrouping(this);
			}

			SetFunctions(
				new FileToken(name,
					regularity, blockNumber, subIndex, legends, this, this.owner),
				new OffsetRealSnapshotStorageGenericStorage(this, this.owner.HideDevice.AutoSection),
				grouping);
		}

		protected override void UpdateHardware()
		{
			// The queue is told only to toggle its domain; the new value itself is not passed
			// here.
			owner.ToggleDomain();
		}
	}

	class FunctionTable : BoolGenericFunction
	{
		public FunctionTable(string name, AssignerRegularity regularity,
			int blockNumber, int subIndex,
			ConfigQueue owner, bool initialValue, string legendSuffix = null)
			: base(BoolValueEventArgs.GetBoolValueEventArgs(initialValue), false)
		{
			this.owner = owner;

			string[] baseLegends = { "Link", "TempoLink", "Tempo Link" };
			string[] legends;
			// For example, the suffix " 2" gives Link, Link 2, TempoLink 2, Tempo Link 2.
			if (legendSuffix != null)
			{
				legends = new string[baseLegends.Length + 1]; 
				legends[0] = baseLegends[0];
				for (int index = 0; index < baseLegends.Length; index++)
				{
					legends[index + 1] = baseLegends[index] + legendSuffix;
				}
			}
			else legends = baseLegends;

			SetFunctions(new SwitchGenericAssignerFunction(name, regularity, blockNumber, subIndex,
				legends, this),
				new SnapshotStorageGenericStorage(this, this.owner.HideDevice.AutoSection),
				new NoGenericGrouping(this));
			if (AssignerRegularityHelper.IsSlaveRegularity(regularity))
			{
				GenericAssignerFunction.SetValidity(false); // slaves can't be able to set these..
			}
		}
		private readonly ConfigQueue owner;

		protected override void UpdateHardware()
		{
			
		}
	}
}
