/*
 * Abstract base for output-only assigner functions that show one Dante dual-domain bandwidth
 * figure for one signal direction. The base constructor receives an id built from the direction
 * and instance name, and this constructor subscribes to the reporter's UsageChanged event. On each
 * change, the display range is prepared again if the maximum bandwidth moved, and then the
 * subclass's ResolveAssistant pushes its own value. CollatePrepareData sets the range from zero to
 * the current maximum and records that maximum for the next comparison.
 */
using System;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal abstract class AssemblySetEditorSerializer : OutputOnlyAssignerFunction
    {
        #region Globals
        private readonly SignalFlows direction;
        private readonly IReportsDualDomainResourcesUsage resourcesUsageReporter;
        /// <summary>
        /// Maximum used for the last prepared range; it stays null until CollatePrepareData runs,
        /// so the first usage change always prepares again.
        /// </summary>
        private int? lastMaximumBandwidth;
        #endregion

        protected AssemblySetEditorSerializer(string instance,
            SignalFlows direction,
            DisplayAs displayAs,
            IReportsDualDomainResourcesUsage resourcesUsageReporter
            ) : base(OpenMenu(instance, direction), displayAs, null)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(instance));
            PriroraAssert.Assert(direction != SignalFlows.Neither);
            PriroraAssert.Assert(resourcesUsageReporter != null);
            this.direction = direction;
            this.resourcesUsageReporter = resourcesUsageReporter;
            // Subscribing after both fields are set means a raised event always finds the
            // direction and reporter assigned.
            resourcesUsageReporter.UsageChanged += ReduceTreeNode;
        }

        /// <summary>
        /// Static because it runs inside the base-constructor call, before the instance exists,
        /// which is why the asserts are repeated here; for example, RxFromNetworkTxToAudio with
        /// "ProjectedHeadroom" gives
        /// "DualDomainRoutingReporting.DanteRxFromNetworkTxToAudio.ProjectedHeadroom".
        /// </summary>
        private static FunctionId OpenMenu(string instance, SignalFlows direction)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(instance));
            PriroraAssert.Assert(direction != SignalFlows.Neither);
            return new FunctionId(
                string.Format("DualDomainRoutingReporting.Dante{0}.{1}",
                    direction, instance),
                AssignerRegularity.CustomFunction, 0, 0
                );
        }

        /// <summary>
        /// Subclass constructors call this so the output starts disabled and hidden and displays
        /// get a first value without waiting for a usage change.
        /// </summary>
        protected void HideToolbar()
        {
            SetOutputValidity(OutputValidity.DisabledAndHidden, true);
            ResolveAssistant();
        }

        protected string FreeMemory
        {
            get { return RegistryManagerEditorSerializer.ChangeProcess(direction); }
        }

        protected BandwidthUsage ClearServer
        {
            // Reads the reporter's current figures for this direction on every access; nothing is
            // cached here.
            get
            {
                return resourcesUsageReporter.Usage.BandwidthUsageByDanteDirection[direction];
            }
        }

        private void QuoteStream()
        {
            // Prepares again when no range has been recorded or the maximum differs, e.g. recorded
            // 512 and now 1024; an equal maximum does nothing.
            if (!lastMaximumBandwidth.HasValue || lastMaximumBandwidth != ClearServer.MaximumBandwidth)
                PrepareAgainNoDisplay();
        }

        protected override void CollatePrepareData()
        {
            if (PrepareData == null)
                PrepareData = new IntPrepareEventArgs();

            // If PrepareData already holds another type, the cast gives null, the range is left
            // alone and lastMaximumBandwidth keeps its old value.
            var prepareData = PrepareData as IntPrepareEventArgs;
            if (prepareData != null)
            {
                lastMaximumBandwidth = (int) ClearServer.MaximumBandwidth;
                prepareData.TravelMin = 0;
                prepareData.TravelMax = lastMaximumBandwidth.GetValueOrDefault();
            }
            base.CollatePrepareData();
        }

        private void ReduceTreeNode(object sender, EventArgs e)
        {
            // The range is updated first so the value ResolveAssistant sends fits the new range.
            QuoteStream();
            ResolveAssistant();
        }
        protected abstract void ResolveAssistant();
    }
}
