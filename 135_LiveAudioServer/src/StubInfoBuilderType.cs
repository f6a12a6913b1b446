/*
 * Defines the allocated-usage publisher, which builds one display function for each Dante
 * direction from the aggregated allocated usage reporter, and the shared base for these
 * dual-domain usage functions. The base builds each function id from its name and direction,
 * subscribes to the reporter's usage-changed event, and reads the bandwidth usage for its
 * direction on demand. On each change it re-prepares the display travel range if the maximum
 * bandwidth has moved, then calls the subclass's display update. Subclasses call Initialise at the
 * end of their constructor to mark the output valid and push the first value.
 */
namespace LiveAudioServer
{
	using System;
	using System.ComponentModel.Composition;

	using PRIRORA.SolraLor;
	using PRIRORA.NetworkTypes;
	using PRIRORA.DualDomainRouting.Reporting;
	using PRIRORA.SolraLor.GenericControl;

	/// <summary>
	/// Publishes the allocated dual-domain channel usage for each Dante direction.
	/// </summary>
	[Export(typeof(PathStreamBuilderType))]
	internal sealed class AllocatedUsagePublisher : PathStreamBuilderType
	{
		#region Nested Types

		private sealed class AllocatedUsageFunction : DualDomainUsageFunction
		{
			public AllocatedUsageFunction(AggregatedAllocatedResourcesUsageReporter usageReporter, SignalFlows signalFlow)
				: base("AllocatedUsage", signalFlow, DisplayAs.Raw, usageReporter)
			{
				Initialise();
			}

			protected override void UpdateDisplays()
			{
				uint channelsInUse = Bandwidth.ChannelsInUse;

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
		private AllocatedUsagePublisher(AggregatedAllocatedResourcesUsageReporter usageReporter)
		{
			DanteDirections.ForEach(signalFlow => new AllocatedUsageFunction(usageReporter, signalFlow));
		}

		#endregion Constructor
	}

	internal abstract class DualDomainUsageFunction : OutputOnlyAssignerFunction
	{
		#region Properties

		protected string DanteDirectionName
		{
			get
			{
				switch (signalFlow)
				{
					// Only the two flows that DanteDirections supplies are handled; any other flow
					// throws.
					case SignalFlows.DanteToBulkIO:
						return "transmit";
					case SignalFlows.BulkIOToDante:
						return "receive";
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		protected BandwidthUsage Bandwidth
		{
			get
			{
				return usageReporter.Usage.BandwidthUsageByDanteDirection[signalFlow];
			}
		}

		#endregion

		#region Fields

		private readonly SignalFlows signalFlow;
		private readonly IReportsDualDomainResourcesUsage usageReporter;
		private int? preparedMaximumBandwidth;

		#endregion

		#region Constructor

		protected DualDomainUsageFunction(string name, SignalFlows signalFlow, DisplayAs displayAs, IReportsDualDomainResourcesUsage usageReporter)
			: base(BuildFunctionId(name, signalFlow), displayAs)
		{
			this.signalFlow = signalFlow;
			this.usageReporter = usageReporter;
			usageReporter.UsageChanged += OnUsageChanged;
		}

		#endregion

		#region Private Methods

		private static FunctionId BuildFunctionId(string name, SignalFlows signalFlow)
		{
			// For BulkIOToDante and the name "AllocatedUsage" the id is
			// "DualDomainRoutingReporting.DanteBulkIOToDante.AllocatedUsage".
			var id = string.Format("DualDomainRoutingReporting.Dante{0}.{1}", signalFlow, name);
			return new FunctionId(id, AssignerRegularity.DualDomainRouting);
		}
		#endregion

		#region Protected Methods

		protected void Initialise()
		{
			SetOutputValidity(OutputValidity.Valid);
			UpdateDisplays();
		}

		protected abstract void UpdateDisplays();

		protected override void CollatePrepareData()
		{
			if (PrepareData == null)
				PrepareData = new IntPrepareEventArgs();

			IntPrepareEventArgs data = PrepareData as IntPrepareEventArgs;
			if (data != null)
			{
				// The maximum used for the travel range is stored so that later usage changes can
				// tell whether the range is out of date.
				preparedMaximumBandwidth = (int) Bandwidth.MaximumBandwidth;
				data.TravelMin = 0;
				data.TravelMax = preparedMaximumBandwidth.Value;
			}

			base.CollatePrepareData();
		}

		#endregion

		#region Private Methods

		private void RefreshPrepareDataIfNeeded()
		{
			// Re-prepares when nothing has been prepared yet or when the reporter's maximum
			// bandwidth differs from the one last used, for example 64 prepared and 128 now.
			if (!preparedMaximumBandwidth.HasValue || preparedMaximumBandwidth.Value != Bandwidth.MaximumBandwidth)
				base.PrepareAgainNoDisplay();
		}

		private void OnUsageChanged(object sender, EventArgs e)
		{
			// This runs on every reporter change, even when this function's direction is
			// unaffected; the subclass then skips values that have not changed.
			RefreshPrepareDataIfNeeded();
			UpdateDisplays();
		}

		#endregion
	}
}
