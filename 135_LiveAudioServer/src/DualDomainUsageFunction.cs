/*
 * Base for read-only Dante usage values. Each instance is tied to one signal direction and one
 * usage reporter. It subscribes to the reporter's UsageChanged event on construction and reads
 * that direction's BandwidthUsage whenever it is needed. On each change it first requests a fresh
 * prepare if the maximum bandwidth is unknown or has moved, then lets the subclass publish its
 * value. Preparing sets the display travel from 0 to that maximum.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;

namespace LiveAudioServer {
    internal abstract class DualDomainUsageFunction : OutputOnlyAssignerFunction {

        private readonly SignalFlows flow;
        private readonly IReportsDualDomainResourcesUsage reporter;

        private Int32? maximumBandwidth;

        protected DualDomainUsageFunction(String name , SignalFlows flow , DisplayAs displayAs , IReportsDualDomainResourcesUsage reporter)
            : base(BuildFunctionId(name , flow) , displayAs , null) {

            PriroraAssert.Assert(!String.IsNullOrEmpty(name));
            PriroraAssert.Assert(flow != SignalFlows.None);
            PriroraAssert.Assert(reporter != null);

            this.flow = flow;
            this.reporter = reporter;

            reporter.UsageChanged += OnUsageChanged;
        }
        private static FunctionId BuildFunctionId(String name , SignalFlows flow) {
            PriroraAssert.Assert(!String.IsNullOrEmpty(name));
            PriroraAssert.Assert(flow != SignalFlows.None);

            // Name "ProjectedUsage" with flow Transmit gives
            // "DualDomainRoutingReporting.DanteTransmit.ProjectedUsage", marked ReadOnly with both
            // numbers 0.
            return new FunctionId(String.Format("DualDomainRoutingReporting.Dante{0}.{1}" , flow , name) , AssignerRegularity.ReadOnly , 0 , 0);
        }
        /// <summary>
        /// Subclasses call this at the end of their own constructors, after this base has
        /// subscribed to the reporter, so the first value goes out once the output is marked valid.
        /// </summary>
        protected void PublishInitialValue() {
            SetOutputValidity(OutputValidity.Valid , true);

            UpdateValue();
        }

        protected abstract void UpdateValue();

        protected String DirectionName => flow.DirectionAsString();
        protected BandwidthUsage CurrentUsage => reporter.Usage.BandwidthUsageByDanteDirection[flow];

        private void UpdateRange() {
            // maximumBandwidth is only set in CollatePrepareData, so until a prepare has run, and
            // whenever the reported maximum changes, each usage change requests another prepare.
            if(!maximumBandwidth.HasValue || maximumBandwidth.Value != CurrentUsage.MaximumBandwidth) {
                PrepareAgainNoDisplay();
            }
        }
        protected override void CollatePrepareData() {
            if(PrepareData == null) {
                PrepareData = new IntPrepareEventArgs();
            }

            // If PrepareData already holds another type, the travel range is left unchanged and
            // maximumBandwidth is not recorded.
            if(PrepareData is IntPrepareEventArgs intPrepareEventArgs) {
                maximumBandwidth = (Int32)CurrentUsage.MaximumBandwidth;
                intPrepareEventArgs.TravelMin = 0;
                intPrepareEventArgs.TravelMax = maximumBandwidth.Value;
            }

            base.CollatePrepareData();
        }

        private void OnUsageChanged(Object sender , EventArgs e) {
            UpdateRange();
            UpdateValue();
        }
    }
}
