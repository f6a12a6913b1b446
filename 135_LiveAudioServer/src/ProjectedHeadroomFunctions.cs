/*
 * Publishes, for each Dante direction, the headroom reported by the aggregated projected-resources
 * reporter, as an integer output function built per direction. A value is sent only when it
 * changes. When headroom reaches zero while channels are in use, a status-bar warning is also
 * shown.
 */
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
	[Export(typeof(DatabaseSiteMemoryResolver))]
	internal sealed class ProjectedHeadroomFunctions : DatabaseSiteMemoryResolver
	{
		[ImportingConstructor]
		private ProjectedHeadroomFunctions(PRIRORA.DualDomainRouting.Reporting.AggregatedProjectedResourcesUsageReporter usageReporter)
		{
			DanteDirections.ForEach(direction => new ProjectedHeadroomFunction(usageReporter, direction));
		}

		private sealed class ProjectedHeadroomFunction : DualDomainUsageFunction
		{
			private System.Nullable<uint> lastSentValue;

			public ProjectedHeadroomFunction(PRIRORA.DualDomainRouting.Reporting.IReportsDualDomainResourcesUsage usageReporter, PRIRORA.SolraLor.SignalFlows direction)
				: base("ProjectedHeadroom", direction, PRIRORA.NetworkTypes.DisplayAs.DisplayAsInt, usageReporter)
			{
				Initialise();
			}

			protected override void UpdateValue()
			{
				PRIRORA.DualDomainRouting.Reporting.BandwidthUsage usage = DirectionUsage;
				uint headroom = usage.Headroom;
				if (lastSentValue == headroom)
				{
					return;
				}
				SendToDisplays(new PRIRORA.NetworkTypes.IntValueEventArgs((int)headroom));
				lastSentValue = headroom;
				// Because this check comes after the unchanged-value return, the warning appears
				// once each time headroom drops to zero, not on every later change while it stays
				// zero. Zero headroom with no channels in use gives no warning.
				if (headroom == 0 && usage.ChannelsInUse != 0)
				{
					PRIRORA.StatusBarLib.StatusBar.SendMessage(new PRIRORA.NetworkTypes.WarningMsgEventArgs($"All Dante dual-domain {DirectionName} have now been used.", PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard, default(System.Guid)));
				}
			}
		}
	}
}
