/*
 * Creates one headroom display function for each Dante direction when composed, each fed by the
 * aggregated projected usage reporter. Each function shows the remaining headroom for its
 * direction and skips values that have not changed. It posts a status-bar warning when headroom
 * reaches zero while channels are in use.
 */
namespace LiveAudioServer
{
	using System.ComponentModel.Composition;

	using PRIRORA.DualDomainRouting.Reporting;
	using PRIRORA.SolraLor;
	using PRIRORA.NetworkTypes;
	using PRIRORA.StatusBarLib;
	using PRIRORA.SolraLor.GenericControl;

	/// <summary>
	/// Publishes the projected dual-domain headroom for each Dante direction.
	/// </summary>
	[Export(typeof(PathStreamBuilderType))]
	internal sealed class ProjectedHeadroomPublisher : PathStreamBuilderType
	{
		#region Nested Types

		private sealed class ProjectedHeadroomFunction : DualDomainUsageFunction
		{
			public ProjectedHeadroomFunction(IReportsDualDomainResourcesUsage usageReporter, SignalFlows signalFlow)
				: base("ProjectedHeadroom", signalFlow, DisplayAs.Raw, usageReporter)
			{
				Initialise();
			}

			protected override void UpdateDisplays()
			{
				var usage = Bandwidth;
				var headroom = usage.Headroom;

				// The first call always sends, because nothing has been shown yet; after that a
				// value is sent only when it changes, so the warning below fires once each time
				// headroom moves to zero.
				if (lastDisplayedHeadroom.HasValue && lastDisplayedHeadroom == headroom)
					return;

				SendToDisplays(new IntValueEventArgs((int) usage.Headroom));

				lastDisplayedHeadroom = headroom;

				if (headroom == 0 && usage.ChannelsInUse != 0)
				{
					StatusBar.SendMessage(
						new WarningMsgEventArgs(string.Format(
							@"Last dual-domain channel has been allocated on the Dante {0} side.",
							DanteDirectionName)));
				}
			}

			#region Fields

			private uint? lastDisplayedHeadroom;

			#endregion
		}

		#endregion Nested Types

		#region Constructor

		[ImportingConstructor]
		private ProjectedHeadroomPublisher(AggregatedProjectedResourcesUsageReporter usageReporter)
		{
			// The functions are not stored here; each one subscribes to the reporter's
			// usage-changed event in the base constructor.
			DanteDirections.ForEach(signalFlow => new ProjectedHeadroomFunction(usageReporter, signalFlow));
		}

		#endregion Constructor
	}
}
