/*
 * Base class for status functions that report Dante dual-domain resource usage for one signal-flow
 * direction. The constructor builds the function id from the resource name and direction and
 * subscribes to the reporter's UsageChanged event. Subclasses must call Initialize after
 * construction to mark the output valid and push a first value. On each usage change, the prepared
 * travel range is refreshed if the maximum bandwidth differs, and then the subclass's
 * UpdateDisplayedValue runs.
 */
using System;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal abstract class DualDomainResourceUsageFunction : OutputOnlyAssignerFunction
    {
        private readonly SignalFlows signalFlowDirection;
        private readonly IReportsDualDomainResourcesUsage resourcesReporter;

        /// <summary>
        /// Holds the last maximum bandwidth written into the prepare data. It stays null until
        /// CollatePrepareData first runs, which forces a re-prepare on the next usage change.
        /// </summary>
        private int? previousMaximumBandwidth;

        protected DualDomainResourceUsageFunction(string resourceNameWithinNamespace, SignalFlows signalFlowDirection, DisplayAs displayAs, IReportsDualDomainResourcesUsage resourcesReporter)
            : base(CreateFunctionId(resourceNameWithinNamespace, signalFlowDirection), displayAs, null)
        {
            PriroraAssert.Assert(!String.IsNullOrEmpty(resourceNameWithinNamespace));
            PriroraAssert.Assert(signalFlowDirection != 0);
            PriroraAssert.Assert(resourcesReporter != null);

            this.signalFlowDirection = signalFlowDirection;

            this.resourcesReporter = resourcesReporter;
            this.resourcesReporter.UsageChanged += this.OnUsageChanged;
        }

        private static FunctionId CreateFunctionId(string resourceNameWithinNamespace, SignalFlows signalFlowDirection)
        {
            PriroraAssert.Assert(!String.IsNullOrEmpty(resourceNameWithinNamespace));
            PriroraAssert.Assert(signalFlowDirection != 0);

            // For example, direction Output with the name AllocatedUsage gives the id
            // DualDomainRoutingReporting.DanteOutput.AllocatedUsage.
            return new FunctionId(String.Format("DualDomainRoutingReporting.Dante{0}.{1}", signalFlowDirection, resourceNameWithinNamespace), AssignerRegularity.ThreadSafeAndOptimized, 0, 0);
        }

        protected void Initialize()
        {
            SetOutputValidity(OutputValidity.Valid, true);
            UpdateDisplayedValue();
        }

        protected string DirectionDisplayString
        {
            get { return SelectionServiceConditionSet.HideEmulator(this.signalFlowDirection); }
        }

        protected BandwidthUsage Usage
        {
            get { return this.resourcesReporter.Usage.BandwidthUsageByDanteDirection[this.signalFlowDirection]; }
        }

        private void RefreshRangeIfMaximumBandwidthChanged()
        {
            // Re-preparing when no maximum is recorded yet, or when it has changed, keeps the
            // display's travel range in step with the reporter's current maximum bandwidth.
            if (!this.previousMaximumBandwidth.HasValue || this.previousMaximumBandwidth.Value != this.Usage.MaximumBandwidth)
            {
                PrepareAgainNoDisplay();
            }
        }

        protected override void CollatePrepareData()
        {
            if (this.PrepareData == null)
            {
                this.PrepareData = new IntPrepareEventArgs();
            }

            var intPrepareEventArgs = this.PrepareData as IntPrepareEventArgs;
            if (intPrepareEventArgs != null)
            {
                // The maximum is stored before the range is set so that the next usage change can
                // compare against it. The range then runs from 0 to that maximum.
                this.previousMaximumBandwidth = (int)this.Usage.MaximumBandwidth;
                intPrepareEventArgs.TravelMin = 0;
                intPrepareEventArgs.TravelMax = this.previousMaximumBandwidth.Value;
            }

            base.CollatePrepareData();
        }

        private void OnUsageChanged(Object sender, EventArgs eventArgs)
        {
            this.RefreshRangeIfMaximumBandwidthChanged();
            this.UpdateDisplayedValue();
        }

        protected abstract void UpdateDisplayedValue();
    }
}
