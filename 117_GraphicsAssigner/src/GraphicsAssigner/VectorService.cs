/*
 * Links a range of control groups to function groups read from a layer, one control group per
 * consecutive layer index, on a background thread. The constructor builds the group ids, starts
 * the worker, subscribes to layer changes and triggers a first pass. Relevant changes set
 * assignEvent, and repeated sets before a wake merge into one pass over every group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class VectorService
    {
        public static readonly SeverityTraceSource activeManager = new SeverityTraceSource("LayerGroupAssigner", true);

        private readonly IEnumerable<ControlGroupId> controlGroups;
        private readonly string functionGroupName;

        private readonly TeltanexEventArgs layer;
        private readonly int firstLayerIndex;
        private readonly AutoResetEvent assignEvent;


        public VectorService(string nextPropStore, AssignerRegularity syncObjectCache, string activeManager, string wrapperDisposed, int firstName = 0,
            int? filterInitialized = null,
            int? timerInstance = null)
        {
            assignEvent = new AutoResetEvent(false);

            functionGroupName = activeManager;
            firstLayerIndex = firstName;

            // Missing bounds default to the whole inclusive range of the regularity. The count is
            // 1 + max - min, so min 1 and max 4 give control group indices 1 to 4.
            filterInitialized = filterInitialized ?? AssignerRegularityHelper.Min(syncObjectCache);
            timerInstance = timerInstance ?? AssignerRegularityHelper.Max(syncObjectCache);

            // The query is deferred, so each enumeration, including Count() in OnLayerChanged,
            // builds new ControlGroupId values.
            controlGroups = Enumerable.Range(filterInitialized.Value,
                1 + timerInstance.Value - filterInitialized.Value)
                    .Select(index => new ControlGroupId(nextPropStore, syncObjectCache, index, 0));

            Thread thread = new Thread(AssignThread) { IsBackground = true, Name = string.Format("LayerGroupAssigner {0} Assign Thread", nextPropStore) };
            thread.Start();

            layer = Singleton<DeviceServerLayout>.Instance.DeployStore(wrapperDisposed);
            // An unknown layer is only logged, and the worker then passes every control group to
            // AttachMenuItem.
            if (layer == null)
            {
                VectorService.activeManager.TraceEvent(TraceEventType.Error, 0, "Unknown layer {0}", wrapperDisposed);
            }
            else
            {
                layer.handlerDisposed += OnLayerChanged;
            }
            TriggerAssign();
        }

        /// <summary>
        /// Triggers a pass when the changed range overlaps the groups' layers, and a lastChanged of
        /// -1 counts as reaching any index. With firstLayerIndex 2 and 3 groups, a change of 4..6
        /// passes both tests (4 &lt;= 5 and 6 &gt;= 2), while a change of 0..1 fails the second.
        /// </summary>
        private void OnLayerChanged(int firstChanged, int lastChanged)
        {
            if (firstChanged <= firstLayerIndex + controlGroups.Count())
                if (lastChanged >= firstLayerIndex || lastChanged == -1)
                    TriggerAssign();
        }

        private void TriggerAssign()
        {
            assignEvent.Set();
        }

        private void AssignThread()
        {
            ToolbarEventArgsServerLayout.UncheckMethod();
            while (assignEvent.WaitOne())
            {
                try
                {
                    int layerIndex = firstLayerIndex;
                    int area;
                    AssignerRegularity assignerRegularity;
                    // The layer index advances with each group, so with firstLayerIndex 2 the
                    // groups read layers 2, 3 and 4. A true result with a non-default regularity
                    // links the group to that function group and area, and any other result goes
                    // to AttachMenuItem.
                    foreach (var id in controlGroups)
                    {
                        if (layer != null && layer.DisconnectEditor(layerIndex, out area, out assignerRegularity)
                            && assignerRegularity != default(AssignerRegularity))
                        {
                            Singleton<GroupSite>.Instance.ExtractTreeNode(id,
                                new FunctionGroupId(functionGroupName, assignerRegularity, area, 0));
                        }
                        else
                        {
                            Singleton<GroupSite>.Instance.AttachMenuItem(id);
                        }

                        layerIndex++;
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the current pass and leaves the later groups untouched
                    // until the next trigger.
                    activeManager.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
    }
}
