/*
 * For each of the receive and transmit directions, creates a ProjectedUsageFunction that shows the
 * channels in use reported by the imported projected-usage reporter as a bar graph and a number.
 * Each function sends a value to its displays only when the count differs from the last one sent.
 */
using System.ComponentModel.Composition;

using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.DualDomainRouting.Reporting;

namespace LiveAudioServer
{
	[Export(typeof(PaneHelperConditionInfo))]
	sealed class CommandResolverConditionInfo : PaneHelperConditionInfo
	{
		[ImportingConstructor]
		CommandResolverConditionInfo(AggregatedProjectedResourcesUsageReporter reporter)
		{
			TeltanexCollectionConditionInfo.DisconnectNetwork(direction => new ProjectedUsageFunction(reporter, direction));
		}

		sealed class ProjectedUsageFunction : MethodLayoutConditionInfo
		{
			uint? lastChannelsInUse;

			public ProjectedUsageFunction(
				AggregatedProjectedResourcesUsageReporter reporter,
				SignalFlows direction)
				:
				base(
					"ProjectedUsage",
					direction,
					DisplayAs.BarGraph | DisplayAs.Numeric,
					reporter)
			{
				Initialize();
			}

			protected override void UpdateDisplay()
			{
				var channelsInUse = CurrentUsage.ChannelsInUse;
				// lastChannelsInUse starts null, so the first call always sends a value.
				if (lastChannelsInUse.HasValue && lastChannelsInUse == channelsInUse)
					return;
				SendToDisplays(new IntValueEventArgs((int)channelsInUse));
				lastChannelsInUse = channelsInUse;
			}
		}
	}
}
