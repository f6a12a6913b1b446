/*
 * Base for output-only display functions that show one figure from a dual-domain usage reporter
 * for one Dante direction. The constructor builds the function id from the name and direction and
 * subscribes to the reporter's UsageChanged. Each change first re-prepares the function if the
 * maximum bandwidth has moved, then asks the subclass to refresh its display. Subclasses call
 * Initialise at the end of their own constructor so that validity is set and a first value is
 * sent.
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
    abstract class DualDomainUsageFunction : OutputOnlyAssignerFunction
    {
        private readonly SignalFlows direction;
        private readonly IReportsDualDomainResourcesUsage reporter;
        protected abstract void UpdateDisplay();
        /// <summary>
        /// Maximum captured at the last prepare. It is null until CollatePrepareData first runs,
        /// which makes the first usage change force a re-prepare.
        /// </summary>
        private int? preparedMaximum;
        protected DualDomainUsageFunction(string name, SignalFlows direction, DisplayAs displayAs, IReportsDualDomainResourcesUsage reporter)
            : base(
				CreateFunctionId(name, direction), displayAs, null)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(name));
            PriroraAssert.Assert(direction != SignalFlows.None);
            PriroraAssert.Assert(reporter != null);
            this.direction = direction;
            this.reporter = reporter;
            reporter.UsageChanged += this.OnUsageChanged;
        }
        private static FunctionId CreateFunctionId(string name, SignalFlows direction)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(name));
            PriroraAssert.Assert(direction != SignalFlows.None);
            // Example: direction Transmission with name AllocatedUsage gives the id
            // DualDomainRoutingReporting.DanteTransmission.AllocatedUsage.
            return new FunctionId(string.Format("DualDomainRoutingReporting.Dante{0}.{1}", direction, name), AssignerRegularity.EnhancedDan, 0, 0);
        }
        protected void Initialise()
        {
            this.SetOutputValidity(OutputValidity.UnitToDisplaysOnly, true);
            // UpdateDisplay is abstract, so it runs here, from the subclass constructor, and not
            // from this base constructor.
            UpdateDisplay();
        }
        protected string DirectionName
        {
            get
            {
                return this.direction.DirectionAsString();
            }
        }
        protected BandwidthUsage CurrentUsage
        {
            get
            {
                return this.reporter.Usage.BandwidthUsageByDanteDirection[this.direction];
            }
        }
        private void CheckMaximumChanged()
        {
            // Example: prepared 512 and current maximum 1024 re-prepares without a display update.
            // If both are 512, nothing happens.
            if (!this.preparedMaximum.HasValue || this.preparedMaximum.Value != this.CurrentUsage.MaximumBandwidth)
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

            IntPrepareEventArgs ee = this.PrepareData as IntPrepareEventArgs;
            if (ee != null)
            {
                // The maximum is stored so CheckMaximumChanged can detect later changes. The
                // display's travel then runs from 0 up to that maximum.
                this.preparedMaximum = (int)this.CurrentUsage.MaximumBandwidth;
                ee.TravelMin = 0;
                ee.TravelMax = this.preparedMaximum.Value;
            }

            base.CollatePrepareData();
        }
        private void OnUsageChanged(object sender, EventArgs e)
        {
            // The maximum is checked before the display update so the prepared range is current
            // when the new value is sent.
            this.CheckMaximumChanged();
            this.UpdateDisplay();
        }
    }
}
