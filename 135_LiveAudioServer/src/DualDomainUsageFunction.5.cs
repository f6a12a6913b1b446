/*
 * Base class for the per-direction Dante reporting assigners. It builds the function id from the
 * name and signal flow and subscribes to the usage reporter. On each usage change it re-prepares
 * the display range if the maximum bandwidth moved, then lets the subclass decide whether to send
 * a new value. The subclasses shown call InitialiseValue in their constructors so that a first
 * value goes out at once. Both UpdateValue and CollatePrepareData read the current BandwidthUsage
 * for this flow.
 */
namespace LiveAudioServer {
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.NetworkTypes;
    using System;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///     A small class for updating a single Dante slot.  Also manages the throttling of those updates to minimize network
    ///     traffic.
    /// </summary>
    internal abstract class DualDomainUsageFunction : OutputOnlyAssignerFunction {
        private readonly SignalFlows signalFlow;
        private readonly IReportsDualDomainResourcesUsage usageReporter;
        /// <summary>
        /// Holds the maximum last written into the prepare data and is null until
        /// CollatePrepareData has run, so until then every usage change triggers a re-prepare.
        /// </summary>
        private int? lastMaximum;

        protected DualDomainUsageFunction(string name, SignalFlows signalFlow, DisplayAs displayAs,
                                      IReportsDualDomainResourcesUsage usageReporter)
            : base(BuildFunctionId(name, signalFlow), displayAs, default(ValueEventArgs)) {
            PriroraAssert.Assert(!String.IsNullOrEmpty(name));
            PriroraAssert.Assert((default(SignalFlows) != signalFlow));
            PriroraAssert.Assert(usageReporter != null);

            this.signalFlow = signalFlow;
            this.usageReporter = usageReporter;

            usageReporter.UsageChanged += this.OnUsageChanged;
        }

        private static FunctionId BuildFunctionId(string name, SignalFlows signalFlow) {
            PriroraAssert.Assert(!String.IsNullOrEmpty(name));
            PriroraAssert.Assert((default(SignalFlows) != signalFlow));
            // For example, name "AllocatedUsage" with HosttoCore gives
            // "DualDomainRoutingReporting.DanteHosttoCore.AllocatedUsage".
            return new FunctionId(
                $"DualDomainRoutingReporting.Dante{signalFlow}.{name}", AssignerRegularity.ConsumedByCoreAndHost);
        }

        protected void InitialiseValue() {
            this.SetOutputValidity(OutputValidity.Yellow, true);
            // Sends a value straight away instead of waiting for the first UsageChanged event.
            this.UpdateValue();
        }

        protected abstract void UpdateValue();

        protected string SignalFlowDescription {
            get { return StubTableActivityService.BuildMemory(this.signalFlow); }
        }

        protected BandwidthUsage CurrentBandwidthUsage {
            get { return this.usageReporter.Usage.BandwidthUsageByDanteDirection[this.signalFlow]; }
        }

        private void PrepareAgainIfMaximumChanged() {

            // Compares with the value recorded in CollatePrepareData, so the range is resent only
            // when the maximum changes, for example from 64 to 128, and not on every usage update.
            if (!this.lastMaximum.HasValue || this.lastMaximum.Value != this.CurrentBandwidthUsage.MaximumBandwidth) {
                base.PrepareAgainNoDisplay();
            }
        }

        protected override void CollatePrepareData() {
            // The prepare data is created on first use and reused afterwards. If something else
            // has already set another type, the range step below is skipped but the base still
            // collates.
            if (this.PrepareData == null) {
                this.PrepareData = new IntPrepareEventArgs();
            }

            if (this.PrepareData is IntPrepareEventArgs prepareData) {
                // IntegerPrepareData do not support unsigned ints so we've got to cast the value to an int
                this.lastMaximum = (int)this.CurrentBandwidthUsage.MaximumBandwidth;
                // The display range runs from 0 to the domain's current maximum bandwidth.
                prepareData.TravelMin = 0;
                prepareData.TravelMax = this.lastMaximum.Value;
            }

            base.CollatePrepareData();
        }

        private void OnUsageChanged(object sender, EventArgs e) {
            // Runs on every UsageChanged event, and the subclass's UpdateValue then drops values
            // equal to the last one it sent.
            this.PrepareAgainIfMaximumChanged();
            this.UpdateValue();
        }
    }
}
