/*
 * For each of the receive and transmit directions, creates an AllocatedUsageFunction that shows
 * the channels in use from the imported allocated-resources reporter as a bar graph and a number.
 */
using System.ComponentModel.Composition;

using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.DualDomainRouting.Reporting;

namespace LiveAudioServer
{
	[Export(typeof(PaneHelperConditionInfo))]
	sealed class ProcessSetConditionInfo : PaneHelperConditionInfo
	{
		[ImportingConstructor]
		ProcessSetConditionInfo(AggregatedAllocatedResourcesUsageReporter reporter)
		{
			TeltanexCollectionConditionInfo.DisconnectNetwork(direction => new AllocatedUsageFunction(reporter, direction));
		}

		sealed class AllocatedUsageFunction : MethodLayoutConditionInfo
		{
			uint? lastChannelsInUse;

			public AllocatedUsageFunction(
				AggregatedAllocatedResourcesUsageReporter reporter,
				SignalFlows direction)
				:
				base(
					"AllocatedUsage",
					direction,
					DisplayAs.BarGraph | DisplayAs.Numeric,
					reporter)
			{
				Initialize();
			}

			protected override void UpdateDisplay()
			{
				var channelsInUse = CurrentUsage.ChannelsInUse;
				// lastChannelsInUse starts null, so the first call always sends; after that, a
				// repeated count is skipped and the displays are not updated again.
				if (lastChannelsInUse.HasValue && lastChannelsInUse == channelsInUse)
					return;
				SendToDisplays(new IntValueEventArgs((int)channelsInUse));
				lastChannelsInUse = channelsInUse;
			}
		}
	}
}
