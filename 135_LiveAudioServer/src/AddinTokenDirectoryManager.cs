/*
 * Abstract base for a status-only output function that reports Dante dual-domain bandwidth usage
 * for one signal flow. The constructor builds the function id from a name and the flow and
 * subscribes to the reporter's UsageChanged event. On each change, the prepare data is refreshed
 * when the maximum bandwidth differs from the last one used, and then the subclass's SplitMethod
 * pushes the current value. CollatePrepareData sets the display range to 0..MaximumBandwidth.
 * Subclasses call CheckPage at the end of their constructors to mark the output valid and send the
 * first value.
 */
using System;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    /// A generic Dante Usage control element that works on reporting multi links bandwidth.
    /// </summary>
    abstract class AddinTokenDirectoryManager : OutputOnlyAssignerFunction
    {
        /// <summary>
        /// Flow for this control element.
        /// </summary>
        private readonly SignalFlows flow;

        /// <summary>
        /// Reference to the usage reporter.
        /// </summary>
        private readonly IReportsDualDomainResourcesUsage usageReporter;

        /// <summary>
        /// What was the value last time the value was used in <see cref="CollatePrepareData"/>?
        /// </summary>
        private int? lastMaximumBandwidth;

        /// <summary>
        /// Obligatory constructor.
        /// </summary>
        protected AddinTokenDirectoryManager(string name, SignalFlows flow, DisplayAs displayAs, IReportsDualDomainResourcesUsage usageReporter)
            : base(CreateFunctionId(name, flow), displayAs, null)
        {
            // Name and flow must be usable for the function id, and the reporter is dereferenced
            // straight away to subscribe.
            PriroraAssert.Assert(!string.IsNullOrEmpty(name));
            PriroraAssert.Assert((uint)flow != 0);
            PriroraAssert.Assert(usageReporter != null);

            this.flow = flow;
            this.usageReporter = usageReporter;
            // The reporter's event list now references this object, which keeps instances alive
            // even when the creator discards the reference.
            usageReporter.UsageChanged += OnUsageChanged;
        }

        private static FunctionId CreateFunctionId(string name, SignalFlows flow)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(name));
            PriroraAssert.Assert((uint)flow != 0);

            // For example, name "AllocatedUsage" with SignalFlows.Primary gives
            // "DualDomainRoutingReporting.DantePrimary.AllocatedUsage", which keeps the two flows'
            // ids distinct.
            return new FunctionId
                (
                string.Format("DualDomainRoutingReporting.Dante{0}.{1}", flow, name),
                AssignerRegularity.Status,
                0,
                0
                );
        }

        /// <summary>
        /// Marks the output valid, then sends the current value through the subclass's SplitMethod
        /// so displays get a value without waiting for a usage change.
        /// </summary>
        protected void CheckPage()
        {
            SetOutputValidity(OutputValidity.Valid, true);
            SplitMethod();
        }

        /// <summary>
        /// Flow-specific text from ConfigInvokerDirectoryManager.AttachComponent, used by
        /// subclasses inside status messages.
        /// </summary>
        protected string ConnectForm
        {
            get
            {
                return ConfigInvokerDirectoryManager.AttachComponent(flow);
            }
        }

        /// <summary>
        /// Looked up from the reporter on every access, so it always reflects the latest usage for
        /// this flow rather than a cached copy.
        /// </summary>
        protected BandwidthUsage FreePlugin
        {
            get
            {
                return usageReporter.Usage.BandwidthUsageByDanteDirection[flow];
            }
        }

        private void RefreshPrepareDataIfNeeded()
        {
            // Re-prepares on first use or when the maximum has moved; for example, last 512 and
            // now 1024 re-prepares, while 512 and 512 does nothing.
            if (!lastMaximumBandwidth.HasValue || lastMaximumBandwidth.Value != FreePlugin.MaximumBandwidth)
            {
                PrepareAgainNoDisplay();
            }
        }

        /// <summary>
        /// Recollate the bandwidth information.
        /// </summary>
        protected override void CollatePrepareData()
        {
            // Prepare data is created lazily as integer prepare data on first collation.
            if (PrepareData == null)
            {
                PrepareData = new IntPrepareEventArgs();
            }

            // If PrepareData holds some other type, the range is left alone and
            // lastMaximumBandwidth stays unchanged, so every later usage change requests another
            // re-prepare.
            var intPrepareData = PrepareData as IntPrepareEventArgs;
            if (intPrepareData != null)
            {
                // Records the maximum used for this range so RefreshPrepareDataIfNeeded can detect
                // a change; the cast to int follows C#'s checked or unchecked context for
                // oversized values.
                lastMaximumBandwidth = (int)FreePlugin.MaximumBandwidth;
                intPrepareData.TravelMin = 0;
                intPrepareData.TravelMax = lastMaximumBandwidth.Value;
            }

            base.CollatePrepareData();
        }

        /// <summary>
        /// Changed the channels reported.
        /// </summary>
        private void OnUsageChanged(object sender, EventArgs e)
        {
            // The range is refreshed before the value is sent, so a value above the old maximum
            // reaches displays only after the wider range is in place.
            RefreshPrepareDataIfNeeded();
            SplitMethod();
        }

        protected abstract void SplitMethod();
    }
}
