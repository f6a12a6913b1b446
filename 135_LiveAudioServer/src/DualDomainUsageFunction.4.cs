/*
 * Base for functions that publish one dual-domain bandwidth figure for a single signal flow. The
 * constructor subscribes to the reporter's UsageChanged event. On each change it first checks
 * whether the maximum bandwidth differs from the one last used to prepare the travel range, and
 * re-prepares if so; then it calls the subclass's UpdateValue. Subclasses call PublishInitialValue
 * from their own constructor, after this base has stored the signal flow and reporter that
 * CurrentUsage reads.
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
    /// <summary>
    /// Publishes the number of dual-domain Dante channels currently being used.
    /// </summary>
    internal abstract class DualDomainUsageFunction : OutputOnlyAssignerFunction
    {
        private readonly SignalFlows signalFlow;
        private readonly IReportsDualDomainResourcesUsage usageReporter;
        /// <summary>
        /// Maximum bandwidth captured by the last CollatePrepareData; it stays null until then,
        /// which makes the first change check re-prepare.
        /// </summary>
        private int? lastMaximumBandwidth;

        protected abstract void UpdateValue();

        /// <summary>
        /// Constructor.
        /// </summary>
        protected DualDomainUsageFunction( string functionName,
                                           SignalFlows signalFlow,
                                           DisplayAs displayAs,
                                           IReportsDualDomainResourcesUsage usageReporter )
            : base( CreateFunctionId( functionName, signalFlow ), displayAs, null )
        {
            PriroraAssert.Assert( !string.IsNullOrEmpty( functionName ) );
            PriroraAssert.Assert( signalFlow != SignalFlows.Nothing );
            PriroraAssert.Assert( usageReporter != null );

            this.signalFlow = signalFlow;
            this.usageReporter = usageReporter;
            usageReporter.UsageChanged += OnUsageChanged;
        }

        /// <summary>
        /// Static, and carrying its own asserts, because it runs in the base constructor call
        /// before the constructor body's asserts; for example, "AllocatedUsage" with Input gives
        /// "DualDomainRoutingReporting.DanteInput.AllocatedUsage".
        /// </summary>
        private static FunctionId CreateFunctionId( string functionName,
                                                    SignalFlows signalFlow )
        {
            PriroraAssert.Assert( !string.IsNullOrEmpty( functionName ) );
            PriroraAssert.Assert( signalFlow != SignalFlows.Nothing );

            return new FunctionId
            (
                $"DualDomainRoutingReporting.Dante{signalFlow}.{functionName}"
                , AssignerRegularity.Permanent
            );
        }

        protected void PublishInitialValue()
        {
            SetOutputValidity( OutputValidity.Valid, true ); // yes, we are giving you outputs, even if we don't know their value yet
            UpdateValue();
        }

        protected string SignalFlowName => StubAttributeDatabaseEditor.RegisterTreeNode( signalFlow );

        /// <summary>
        /// Read from the reporter on every access and indexed by this function's signal flow.
        /// </summary>
        protected BandwidthUsage CurrentUsage => usageReporter.Usage.BandwidthUsageByDanteDirection[signalFlow];

        private void CheckMaximumBandwidthChanged()
        {
            var usage = CurrentUsage;

            if
            (
                lastMaximumBandwidth == null
                || lastMaximumBandwidth.Value != usage.MaximumBandwidth
            )
            {
                PrepareAgainNoDisplay();
            }
        }

        /// <summary>
        /// Sets the travel range from 0 to the current maximum bandwidth, for example 0 to 64 for a
        /// maximum of 64, and records that maximum for later comparison. Prepare data of another
        /// type gets no range, but the base collation still runs.
        /// </summary>
        protected override void CollatePrepareData()
        {
            if ( PrepareData == null )
            {
                PrepareData = new IntPrepareEventArgs();
            }

            var prepareData = PrepareData as IntPrepareEventArgs;

            if ( prepareData != null )
            {
                lastMaximumBandwidth = (int)usageReporter.Usage.BandwidthUsageByDanteDirection[signalFlow].MaximumBandwidth;

                prepareData.TravelMin = 0;
                prepareData.TravelMax = lastMaximumBandwidth.Value;
            }

            base.CollatePrepareData();
        }

        private void OnUsageChanged( object sender, EventArgs e )
        {
            CheckMaximumBandwidthChanged();
            UpdateValue();
        }
    }
}
