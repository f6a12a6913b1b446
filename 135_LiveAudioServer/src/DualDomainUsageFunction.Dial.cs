/*
 * Base class for per-console integer output functions, each reporting one Dante direction's
 * dual-domain bandwidth usage. The constructor builds the function id and subscribes to the
 * reporter's UsageChanged event. Derived constructors then call Initialise, which marks the output
 * valid and sends the first value. On each usage change, the display range is prepared again if
 * the direction's maximum bandwidth differs from the last prepared one, and then the derived
 * UpdateValue sends the new value.
 */
using System;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	internal abstract class DualDomainUsageFunction : OutputOnlyAssignerFunction
	{
		private readonly SignalFlows direction;

		private readonly IReportsDualDomainResourcesUsage usageReporter;

		/// <summary>
		/// This is the maximum last used as TravelMax. It is null until CollatePrepareData first
		/// runs, so the first usage change always prepares again.
		/// </summary>
		private System.Nullable<int> preparedMaximum;

		protected abstract void UpdateValue();

		protected DualDomainUsageFunction(string name, SignalFlows direction, DisplayAs displayAs, IReportsDualDomainResourcesUsage usageReporter)
			: base(CreateFunctionId(name, direction), displayAs, null)
		{
			PriroraAssert.Assert(!string.IsNullOrEmpty(name));
			PriroraAssert.Assert(direction != SignalFlows.None);
			PriroraAssert.Assert((object)usageReporter != null);
			this.direction = direction;
			this.usageReporter = usageReporter;
			// The reporter's event keeps a reference to this object, so the function stays
			// reachable while the reporter is, even though the per-direction constructors never
			// store it.
			usageReporter.UsageChanged += OnUsageChanged;
		}

		private static FunctionId CreateFunctionId(string name, SignalFlows direction)
		{
			PriroraAssert.Assert(!string.IsNullOrEmpty(name));
			PriroraAssert.Assert(direction != SignalFlows.None);
			// For example, "ProjectedHeadroom" on Tx gives
			// "DualDomainRoutingReporting.DanteTx.ProjectedHeadroom".
			// SignalFlows names each direction several ways (Tx, Transmit, Source), so the id takes
			// the short name the clients look up.
			string directionName = direction == SignalFlows.Tx ? "Tx" : "Rx";
			return new FunctionId($"DualDomainRoutingReporting.Dante{directionName}.{name}", AssignerRegularity.PerConsole);
		}

		protected void Initialise()
		{
			// Validity is set valid and passed downstream before the first value is sent.
			SetOutputValidity(OutputValidity.OutputValid, true);
			UpdateValue();
		}

		protected string DirectionName => PRIRORA.DualDomainRouting.SignalFlowsExtensions.DirectionAsString(direction);

		protected BandwidthUsage DirectionUsage => usageReporter.Usage.BandwidthUsageByDanteDirection[direction];

		private void RefreshRangeIfChanged()
		{
			if (!preparedMaximum.HasValue || preparedMaximum.Value != (long)(ulong)DirectionUsage.MaximumBandwidth)
			{
				PrepareAgainNoDisplay();
			}
		}

		protected override void CollatePrepareData()
		{
			// Prepare data is created on first use. If the existing data is of another type, the
			// range is left unchanged, but the base collation still runs.
			if (base.PrepareData == null)
			{
				base.PrepareData = new IntPrepareEventArgs();
			}
			if (base.PrepareData is IntPrepareEventArgs prepareData)
			{
				// The range runs from 0 to the direction's current maximum bandwidth, and that
				// maximum is remembered for later change checks.
				preparedMaximum = (int)DirectionUsage.MaximumBandwidth;
				prepareData.TravelMin = 0;
				prepareData.TravelMax = preparedMaximum.Value;
			}
			base.CollatePrepareData();
		}

		private void OnUsageChanged(object sender, EventArgs e)
		{
			RefreshRangeIfChanged();
			UpdateValue();
		}
	}
}
