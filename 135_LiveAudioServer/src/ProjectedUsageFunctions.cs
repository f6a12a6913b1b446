/*
 * Publishes, for each Dante direction, the channels in use reported by the aggregated
 * projected-resources reporter, as an integer output function. The exported outer class only
 * builds one inner function per direction. Each function sends a value to displays only when it
 * differs from the last one sent.
 */
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
	[Export(typeof(DatabaseSiteMemoryResolver))]
	internal sealed class ProjectedUsageFunctions : DatabaseSiteMemoryResolver
	{
		[ImportingConstructor]
		private ProjectedUsageFunctions(PRIRORA.DualDomainRouting.Reporting.AggregatedProjectedResourcesUsageReporter usageReporter)
		{
			DanteDirections.ForEach(direction => new ProjectedUsageFunction(usageReporter, direction));
		}

		private sealed class ProjectedUsageFunction : DualDomainUsageFunction
		{
			private System.Nullable<uint> lastSentValue;

			public ProjectedUsageFunction(PRIRORA.DualDomainRouting.Reporting.AggregatedProjectedResourcesUsageReporter usageReporter, PRIRORA.SolraLor.SignalFlows direction)
				: base("ProjectedUsage", direction, PRIRORA.NetworkTypes.DisplayAs.DisplayAsInt, usageReporter)
			{
				Initialise();
			}

			protected override void UpdateValue()
			{
				uint channelsInUse = DirectionUsage.ChannelsInUse;
				// lastSentValue starts null, so the value sent from Initialise always goes out.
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
