/*
 * Publishes, for each Dante direction, the channels in use reported by the aggregated
 * allocated-resources reporter, as an integer output function. The exported outer class only
 * builds one inner function per direction in its constructor. Each inner function sends a value to
 * displays only when the value differs from the last one it sent.
 */
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
	[Export(typeof(DatabaseSiteMemoryResolver))]
	internal sealed class AllocatedUsageFunctions : DatabaseSiteMemoryResolver
	{
		[ImportingConstructor]
		private AllocatedUsageFunctions(PRIRORA.DualDomainRouting.Reporting.AggregatedAllocatedResourcesUsageReporter usageReporter)
		{
			DanteDirections.ForEach(direction => new AllocatedUsageFunction(usageReporter, direction));
		}

		private sealed class AllocatedUsageFunction : DualDomainUsageFunction
		{
			private System.Nullable<uint> lastSentValue;

			public AllocatedUsageFunction(PRIRORA.DualDomainRouting.Reporting.AggregatedAllocatedResourcesUsageReporter usageReporter, PRIRORA.SolraLor.SignalFlows direction)
				: base("AllocatedUsage", direction, PRIRORA.NetworkTypes.DisplayAs.DisplayAsInt, usageReporter)
			{
				Initialise();
			}

			protected override void UpdateValue()
			{
				uint channelsInUse = DirectionUsage.ChannelsInUse;
				// lastSentValue starts null, so the first call, made from Initialise, always
				// sends.
				if (lastSentValue == channelsInUse)
				{
					return;
				}
				SendToDisplays(new PRIRORA.NetworkTypes.IntValueEventArgs((int)channelsInUse));
				lastSentValue = channelsInUse;
			}
		}
	}
}
