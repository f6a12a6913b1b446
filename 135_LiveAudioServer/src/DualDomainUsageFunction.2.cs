/*
 * Base class for output-only functions that show one Dante direction's dual-domain bandwidth
 * usage. The constructor builds the function id from the name and direction and subscribes to the
 * reporter's UsageChanged. Derived constructors must finish by calling Initialise, which marks the
 * output valid and sends the first display. On each usage change, the travel range is prepared
 * again if MaximumBandwidth has moved, and then the derived UpdateDisplay runs.
 */
using System;
using PRIRORA.DualDomainRouting;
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
        /// This is the maximum last written into the prepare data. It stays null until
        /// CollatePrepareData runs, so the first CheckMaximumChanged always prepares again.
        /// </summary>
        private int? preparedMaximum;

        protected abstract void UpdateDisplay();

        protected DualDomainUsageFunction(string name, SignalFlows direction, DisplayAs displayAs, IReportsDualDomainResourcesUsage usageReporter)
            : base(CreateFunctionId(name, direction), displayAs)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(name));
            PriroraAssert.Assert(direction != SignalFlows.None);
            PriroraAssert.Assert(usageReporter != null);

            this.direction = direction;
            this.usageReporter = usageReporter;
            usageReporter.UsageChanged += OnUsageChanged;
        }

        private static FunctionId CreateFunctionId(string name, SignalFlows direction)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(name));
            PriroraAssert.Assert(direction != SignalFlows.None);
            // For example, the name "AllocatedUsage" with TxOut gives
            // "DualDomainRoutingReporting.DanteTxOut.AllocatedUsage", so each direction gets its
            // own id.
            return new FunctionId(string.Format("DualDomainRoutingReporting.Dante{0}.{1}", direction, name), AssignerRegularity.P5_NTF);
        }

        protected void Initialise()
        {
            SetOutputValidity(OutputValidity.Default, true);
            UpdateDisplay();
        }

        protected string DirectionName
        {
            get { return direction.DirectionAsString(); }
        }

        protected BandwidthUsage Usage
        {
            // The usage is looked up again on every read, so callers always see the reporter's
            // current figures for this direction.
            get { return usageReporter.Usage.BandwidthUsageByDanteDirection[direction]; }
        }

        private void CheckMaximumChanged()
        {
            if (!preparedMaximum.HasValue || preparedMaximum.Value != Usage.MaximumBandwidth)
                PrepareAgainNoDisplay();
        }

        protected override void CollatePrepareData()
        {
            // If PrepareData already holds some other type, the travel range below is left unset.
            if (PrepareData == null)
                PrepareData = new IntPrepareEventArgs();

            IntPrepareEventArgs intPrepareEventArgs = PrepareData as IntPrepareEventArgs;
            if (intPrepareEventArgs != null)
            {
                // Storing the maximum here is what lets CheckMaximumChanged detect a later change.
                // The travel then runs from 0 to this maximum.
                preparedMaximum = (int?)Usage.MaximumBandwidth;
                intPrepareEventArgs.TravelMin = 0;
                intPrepareEventArgs.TravelMax = preparedMaximum.Value;
            }
            base.CollatePrepareData();
        }

        private void OnUsageChanged(object sender, EventArgs e)
        {
            // The range check runs first, so the travel range is updated before the new value is
            // displayed.
            CheckMaximumChanged();
            UpdateDisplay();
        }
    }
}
