/*
 * Creates one display function for each Dante direction when composed, showing the projected
 * number of dual-domain channels in use as reported by the aggregated projected usage reporter.
 */
namespace LiveAudioServer
{
	using System.ComponentModel.Composition;

	using PRIRORA.DualDomainRouting.Reporting;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.GenericControl;
	using PRIRORA.NetworkTypes;


	/// <summary>
	/// Publishes the projected dual-domain channel usage for each Dante direction.
	/// </summary>
	[Export(typeof(PathStreamBuilderType))]
	internal sealed class ProjectedUsagePublisher : PathStreamBuilderType
	{
		#region Nested Types

		private sealed class ProjectedUsageFunction : DualDomainUsageFunction
		{
			public ProjectedUsageFunction(IReportsDualDomainResourcesUsage usageToReport, SignalFlows signalFlow)
				: base("ProjectedUsage", signalFlow, DisplayAs.Raw, usageToReport)
			{
				Initialise();
			}

			protected override void UpdateDisplays()
			{
				uint channelsInUse = Bandwidth.ChannelsInUse;

				// A value is sent only when the count differs from the last one shown; the null
				// starting value makes the first update, from Initialise, always send.
				if (lastDisplayedValue.HasValue && lastDisplayedValue == channelsInUse)
					return;

				SendToDisplays(new IntValueEventArgs((int) channelsInUse));

				lastDisplayedValue = channelsInUse;
			}

			#region Fields

			private uint? lastDisplayedValue;

			#endregion
		}

		#endregion Nested Types

		#region Constructor

		[ImportingConstructor]
		private ProjectedUsagePublisher(AggregatedProjectedResourcesUsageReporter usageReporter)
		{
			// The functions are created but not kept; each hooks the reporter's usage-changed
			// event in the base constructor.
			DanteDirections.ForEach(signalFlow => new ProjectedUsageFunction(usageReporter, signalFlow));
		}

		#endregion Constructor
	}
}
