using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;
using AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    /// <summary>
    /// Create control group assigners.
    /// </summary>
    public class RegistryEventArgs
    {
        /// <summary>
        /// The TraceSource for use by this class.
        /// </summary>
        public static readonly SeverityTraceSource TheTraceSource = new SeverityTraceSource("LayerGroupAssigner", true);

        private readonly AutoResetEvent _assignReset;
        private readonly System.Collections.Generic.IEnumerable<ControlGroupId> _controlGroupIds;
        private readonly string _functionGroupInstance;
        private readonly int _firstFunctionInstance;
        private readonly FileEventArgs _monitorProvider;

        /// <summary>
        /// Create one or more ControlGroup assigners to act on one or a group of videomat layers.
        /// The layers that are affected will have numbers starting from the given start instance to the
        /// given end instance; one ControlGroup assigner is made for each layer.
        /// </summary>
        /// <param name="instanceId">
        /// The instance ID for these ControlGroup assigners.
        /// </param>
        /// <param name="layerType">
        /// The Layer Type of the layers for these ControlGroup assigners.
        /// </param>
        /// <param name="functionGroupInstance">
        /// The FunctionGroup instance for these ControlGroup assigners.
        /// </param>
        /// <param name="layerName">
        /// The name of the layer whose sources are followed.
        /// </param>
        /// <param name="firstFunctionInstance">
        /// The function instance read for the first layer affected.
        /// </param>
        /// <param name="startInstance">The instance number of the first layer affected.</param>
        /// <param name="endInstance">The instance number of the last layer affected.</param>
        public RegistryEventArgs(string instanceId, AssignerRegularity layerType, string functionGroupInstance,
                                  string layerName, int firstFunctionInstance = 0, int? startInstance = null, int? endInstance = null)
        {
            // Copied into locals so the lambda below captures them.
            var local_instanceId = instanceId;
            var local_layerType = layerType;

            _assignReset = new AutoResetEvent(false);

            Func<int, ControlGroupId> toSlot = i => new ControlGroupId(local_instanceId, local_layerType, i, 0);

            _functionGroupInstance = functionGroupInstance;
            _firstFunctionInstance = firstFunctionInstance;

            if (!startInstance.HasValue)
            {
                startInstance = AssignerRegularityHelper.Min(local_layerType);
            }

            if (!endInstance.HasValue)
            {
                endInstance = AssignerRegularityHelper.Max(local_layerType);
            }

            // This is a lazy query. It is re-evaluated on each enumeration, both in Count() and in
            // the thread loop. With defaults of 1 to 4 it yields four ids, for instances 1, 2, 3
            // and 4.
            _controlGroupIds = Enumerable.Range(startInstance.Value, 1 + endInstance.Value - startInstance.Value).Select(toSlot);

            // Build the editor.
            var thread = new Thread(EditorThread)
            {
                IsBackground = true,
                Name = string.Format("LayerGroupAssigner {0} Assign Thread", local_instanceId)
            };
            // Started before the handler is attached, so no signal can come before the thread
            // waits. Nothing signals at construction, so no assignment happens until the first
            // change.
            thread.Start();

            _monitorProvider = Singleton<ActivatorLoader>.Instance.FreeEmulator(layerName);
            // With no provider the thread is never signalled, so the layers stay as they are.
            if (_monitorProvider == null)
            {
                TheTraceSource.TraceEvent(TraceEventType.Error, 0,
                                          "Unknown layer {0}", layerName);
            }
            else
            {
                _monitorProvider.CriticalError += HandleCriticalError;
            }
        }

        private void HandleCriticalError(int slotCount, int max)
        {
            // Reacts only when the reported slot count and max may touch the function instances
            // this object reads. A max of -1 always passes the second test.
            if (slotCount <= _firstFunctionInstance + _controlGroupIds.Count())
            {
                if (max >= _firstFunctionInstance || max == -1)
                {
                    NotifyInstance();
                }
            }
        }

        private void NotifyInstance()
        {
            _assignReset.Set();
        }

        private void EditorThread()
        {
            ControlProviderPaneSite.DisconnectServer();

            // One signal reassigns every layer in the range, whichever slot changed.
            while (_assignReset.WaitOne())
            {
                try
                {
                    // Function instances advance in step with the control group ids: the nth layer
                    // reads _firstFunctionInstance + n.
                    var functionInstance = _firstFunctionInstance;

                    foreach (var controlGroupId in _controlGroupIds)
                    {
                        int reg_num;
                        AssignerRegularity reg;

                        // Hides the layer when there is no provider, no stored value, or a None
                        // regularity.
                        if (_monitorProvider != null &&
                            _monitorProvider.HideMemory(functionInstance, out reg_num, out reg) &&
                            reg != AssignerRegularity.None)
                        {
                            var functionGroupId = new FunctionGroupId(_functionGroupInstance, reg,
                                                                      reg_num, 0);

                            Singleton<ToolbarStack>.Instance.CopyCommand(controlGroupId,
                                                                               functionGroupId);
                        }
                        else
                        {
                            // Hiding here keeps a layer from staying bound to a source that is no
                            // longer set.
                            Singleton<ToolbarStack>.Instance.HideSelection(controlGroupId);
                        }

                        functionInstance++;
                    }
                }
                catch (Exception e)
                {
                    // Logged only, so the loop keeps running. A failure partway through leaves the
                    // earlier layers reassigned and the later ones unchanged.
                    TheTraceSource.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }
    }
}
