/*
 * Binds a contiguous run of control groups, one per registry starting at firstRegistry, to the
 * function group that a named layer selects on each of those registries. The constructor builds
 * the control group ids for the regular range, starts a background thread, looks up the layer and
 * subscribes to its categoryEnabled notification. A relevant layer change sets an auto-reset
 * event; the thread then walks every control group, asks the layer for the selection on the
 * matching registry, and either binds that control group or passes it to
 * AllocateToolboxAndTestStream. Without a layer, every control group takes the second path on each
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assign layer groups between registries.
    /// </summary>
    public class StreamEventArgsRegistryTree
    {
        public static readonly SeverityTraceSource TheTraceSource = new SeverityTraceSource("LayerGroupAssigner", true);

        /// <summary>
        /// A deferred LINQ query: every foreach in AssignLoop and every Count() call re-runs Select
        /// and builds fresh ControlGroupId values.
        /// </summary>
        private readonly IEnumerable<ControlGroupId> controlGroups;
        private readonly string functionGroupName;
        private readonly DomainStreamRegistryTree layer;
        private readonly int firstRegistry;
        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

        public StreamEventArgsRegistryTree(string controlGroupName, AssignerRegularity controlRegularity, string functionGroupName,
                            string layerName, int firstRegistry = 0, int? firstRegular = null, int? lastRegular = null)
        {
            this.functionGroupName = functionGroupName;
            this.firstRegistry = firstRegistry;

            // Missing bounds default to the full Min..Max range of the control regularity.
            if (firstRegular == null)
                firstRegular = AssignerRegularityHelper.Min(controlRegularity);
            if (lastRegular == null)
                lastRegular = AssignerRegularityHelper.Max(controlRegularity);

            // The count is 1 + last - first, so first 3 and last 6 give regulars 3, 4, 5, 6; last
            // equal to first - 1 gives no groups, and a smaller last makes Enumerable.Range throw
            // ArgumentOutOfRangeException.
            this.controlGroups = Enumerable.Range(firstRegular.Value,
                1 + lastRegular.Value - firstRegular.Value)
                                    .Select(regular => new ControlGroupId(controlGroupName, controlRegularity, regular, 0));

            //start the thread that will assign the selected layer
            Thread assignThread = new Thread(AssignLoop) { IsBackground = true, Name = String.Format("LayerGroupAssigner {0} Assign Thread", controlGroupName) };
            // The loop reads layer only after a signal, and the first signal is sent at the end of
            // this constructor, after layer has been set.
            assignThread.Start();

            //find the layer on this registry
            this.layer = Singleton<LineProviderRegistryTree>.Instance.DisconnectTeltanexAndTestStream(layerName);
            //subscribe to notifications if the layer found
            if (this.layer == null)
                TheTraceSource.TraceEvent(TraceEventType.Error, 0, "Unknown layer {0}", layerName);
            else
                this.layer.categoryEnabled += OnSelectedLayerChanged;
            // First pass, so the control groups match the current layer state without waiting for
            // a change.
            SignalAssign();
        }

        /// <summary>
        /// called when the selected layer changes on a registry
        /// </summary>
        private void OnSelectedLayerChanged(int changedRegistry, int sourceRegistry)
        {
            // if changed up to the last assigned registry and the layer comes from the first assigned registry or above, or from any registry
            if (changedRegistry <= firstRegistry + controlGroups.Count())
                if (sourceRegistry >= firstRegistry || sourceRegistry == -1)
                    SignalAssign();
        }

        /// <summary>
        /// Wakes the assign thread.
        /// </summary>
        private void SignalAssign()
        {
            assignEvent.Set();
        }

        private void AssignLoop()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            while (assignEvent.WaitOne())
            {
                try
                {
                    // Advances by one per control group, so the group at position i is served from
                    // registry firstRegistry + i.
                    int localRegistry = firstRegistry;
                    foreach (ControlGroupId controlGroupId in controlGroups)
                    {
                        int registryRegularity;
                        AssignerRegularity registryId;
                        // Binds only when the layer exists, PublishDockingPane returns true and
                        // registryId is defined; registryId fills the regularity slot and
                        // registryRegularity the regular slot of FunctionGroupId, with input 0.
                        if (layer != null
                            && layer.PublishDockingPane(localRegistry, out registryRegularity, out registryId) && registryId != AssignerRegularity.Undefined)
                        {
                            Singleton<MenuService>.Instance.NavigateDomainAndTestStream(controlGroupId,
                                                                      new FunctionGroupId(functionGroupName, registryId, registryRegularity, 0));
                        }
                        else
                            Singleton<MenuService>.Instance.AllocateToolboxAndTestStream(controlGroupId);
                        // Runs in both branches, so the registry number stays aligned with the
                        // control group position.
                        ++localRegistry;
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the rest of this pass, but the loop keeps waiting and the
                    // next signal starts a full pass again.
                    TheTraceSource.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

    }
}
