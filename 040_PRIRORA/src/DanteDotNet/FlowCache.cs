/*
 * Keeps a lock-guarded cache of flow wrappers keyed by position, rebuilt from three delegates: one
 * reports the flow count, one returns a native handle per index, and one wraps a handle in a flow
 * object. Refresh reuses a cached flow when its id still matches the handle at that index and
 * otherwise creates a new one, then swaps in the new map only if something differed.
 */
namespace PRIRORA.DanteDotNet
{
    using System;
    using System.Collections.Generic;
    using SolteRen.Routing;

    internal class FlowCache<TFlow>
        where TFlow : Flow
    {
        public delegate ushort FlowCountGetter();

        public delegate IntPtr FlowHandleGetter(ushort index);

        public delegate TFlow FlowFactory(IntPtr flowHandle);

        private readonly FlowCountGetter getFlowCount;
        private readonly FlowHandleGetter getFlowHandle;
        private readonly FlowFactory createFlow;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Keyed by flow index, not by handle; replaced wholesale by Refresh, so it is not
        /// readonly.
        /// </summary>
        private Dictionary<uint, TFlow> flows = new Dictionary<uint, TFlow>();

        public FlowCache(FlowCountGetter getFlowCount, FlowHandleGetter getFlowHandle, FlowFactory createFlow)
        {
            this.getFlowCount = getFlowCount;
            this.getFlowHandle = getFlowHandle;
            this.createFlow = createFlow;
        }

        public void Clear()
        {
            lock (this.syncRoot)
            {
                this.flows.Clear();
            }
        }

        /// <summary>
        /// Returns true only when the stored list was replaced. A zero count clears the cache and
        /// returns true only if flows were held.
        /// </summary>
        public bool Refresh()
        {
            lock (this.syncRoot)
            {
                var count = this.getFlowCount();

                // No flows: drop everything. Callers get true only if flows existed before.
                if (count == 0)
                {
                    var hadFlows = this.flows.Count > 0;
                    this.flows.Clear();
                    return hadFlows;
                }

                var flowsById = new Dictionary<uint, TFlow>();
                var changed = false;

                // Example: count 3 with a zero handle at index 1 yields entries for 0 and 2 only,
                // and changed is already true.
                for (ushort index = 0; index < count; index++)
                {
                    var flowHandle = this.getFlowHandle(index);
                    if (flowHandle.ToInt64() == 0)
                    {
                        changed = true;
                        continue;
                    }

                    TFlow flow;
                    // A flow is reused only when the same index held a flow whose id equals the
                    // current handle; any other case builds a fresh wrapper.
                    if (this.flows.ContainsKey(index) && this.flows[index].GetId() == flowHandle)
                    {
                        flow = this.flows[index];
                        // The non-short-circuiting |= means RefreshProperties runs on every reused
                        // flow even after a change was already found.
                        changed |= flow.RefreshProperties();
                    }
                    else
                    {
                        flow = this.createFlow(flowHandle);
                        changed = true;
                    }

                    flowsById.Add(index, flow);
                }

                // Catches flows lost when the count shrinks: 4 cached and 3 read, all unchanged,
                // still reports a change.
                changed |= flowsById.Count != this.flows.Count;
                if (!changed)
                {
                    return false;
                }

                this.flows.Clear();
                this.flows = flowsById;
                return true;
            }
        }
    }
}
