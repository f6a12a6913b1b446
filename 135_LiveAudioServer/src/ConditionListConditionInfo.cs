/*
 * Shows the projected dual-domain headroom for each Dante direction and defines the base class
 * shared by these usage displays. MethodLayoutConditionInfo builds a function id from a name and a
 * direction and subscribes to the reporter's UsageChanged. On each change it re-prepares the bar
 * range if MaximumBandwidth has moved, then asks the subclass to redraw. Subclasses must call
 * Initialize from their constructors so a first value is shown.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.StatusBarLib;
using PRIRORA.DualDomainRouting.Reporting;

namespace LiveAudioServer
{
	[Export(typeof(PaneHelperConditionInfo))]
	sealed class ConditionListConditionInfo : PaneHelperConditionInfo
	{
		[ImportingConstructor]
		ConditionListConditionInfo(AggregatedProjectedResourcesUsageReporter reporter)
		{
			TeltanexCollectionConditionInfo.DisconnectNetwork(direction => new ProjectedHeadroomFunction(reporter, direction));
		}

		sealed class ProjectedHeadroomFunction : MethodLayoutConditionInfo
		{
			uint? lastHeadroom;

			public ProjectedHeadroomFunction(IReportsDualDomainResourcesUsage reporter, SignalFlows direction)
				: base("ProjectedHeadroom", direction, DisplayAs.BarGraph | DisplayAs.Numeric, reporter)
			{
				Initialize();
			}

			protected override void UpdateDisplay()
			{
				var usage = CurrentUsage;
				var headroom = usage.Headroom;
				// lastHeadroom starts null, so the first value is always sent; an unchanged
				// headroom is skipped, along with the warning below.
				if (lastHeadroom.HasValue && lastHeadroom == headroom)
					return;
				SendToDisplays(new IntValueEventArgs((int)headroom));
				lastHeadroom = headroom;

				// The warning fires only when headroom has just changed to zero while some
				// channels are in use, so an idle side stays quiet.
				if (headroom == 0 && usage.ChannelsInUse != 0)
				{
					StatusBar.SendMessage(
						new WarningMsgEventArgs(
							"Last dual-domain channel has been allocated on the Dante " + DirectionName
							+ " side."));
				}
			}
		}
	}

	abstract class MethodLayoutConditionInfo : OutputOnlyAssignerFunction
	{
		readonly SignalFlows direction;

		readonly IReportsDualDomainResourcesUsage usageReporter;

		int? preparedMaximum;

		protected abstract void UpdateDisplay();

		protected MethodLayoutConditionInfo(
			string name,
			SignalFlows direction,
			DisplayAs displayAs,
			IReportsDualDomainResourcesUsage usageReporter)
			:
			base(CreateFunctionId(name, direction), displayAs)
		{
			this.direction = direction;
			this.usageReporter = usageReporter;
			usageReporter.UsageChanged += OnUsageChanged;
		}

		static FunctionId CreateFunctionId(string name, SignalFlows direction)
		{
			// For example, Transmit with "ProjectedHeadroom" gives
			// "DualDomainRoutingReporting.DanteTransmit.ProjectedHeadroom".
			return
				new FunctionId(
					string.Format("DualDomainRoutingReporting.Dante{0}.{1}", direction, name),
					AssignerRegularity.BulkActiveBiDir);
		}

		protected void Initialize()
		{
			SetOutputValidity(OutputValidity.CfgdNotValid, true);
			UpdateDisplay();
		}

		protected string DirectionName
		{
			get
			{
				switch (direction)
				{
					case SignalFlows.Transmit:
						return "transmit";
					case SignalFlows.Receive:
						return "receive";
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		protected BandwidthUsage CurrentUsage
		{
			get { return usageReporter.Usage.BandwidthUsageByDanteDirection[direction]; }
		}

		void RefreshRangeIfChanged()
		{
			// While CollatePrepareData has not yet run, preparedMaximum is null, so the first
			// usage change always re-prepares.
			if (!preparedMaximum.HasValue
				|| preparedMaximum.Value != CurrentUsage.MaximumBandwidth)
			{
				PrepareAgainNoDisplay();
			}
		}

		protected override void CollatePrepareData()
		{
			// Creates the prepare data on first use; if it is some other type, the range is left
			// unset and only the base method runs.
			if (PrepareData == null)
				PrepareData = new IntPrepareEventArgs();
			var prepareData = PrepareData as IntPrepareEventArgs;
			if (prepareData != null)
			{
				preparedMaximum = (int)CurrentUsage.MaximumBandwidth;
				prepareData.TravelMin = 0;
				prepareData.TravelMax = preparedMaximum.Value;
			}
			base.CollatePrepareData();
		}

		void OnUsageChanged(object sender, EventArgs e)
		{
			RefreshRangeIfChanged();
			UpdateDisplay();
		}
	}
}
