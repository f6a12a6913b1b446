using SolteRen.Routing;
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet
{
    /// <summary>
    /// Keeps flow objects keyed by their position in the device's list, so that unchanged flows
    /// keep the same object across refreshes.
    /// </summary>
    internal class FlowCollection<TFlow> where TFlow : Flow
    {
        private readonly FlowCountGetter getFlowCount;
        private readonly FlowHandleGetter getFlowHandle;
        private readonly FlowFactory createFlow;
        private Dictionary<uint, TFlow> flows = new Dictionary<uint, TFlow>();
        private readonly object syncRoot = new object();

        public FlowCollection(FlowCountGetter getFlowCount, FlowHandleGetter getFlowHandle, FlowFactory createFlow)
        {
            this.getFlowCount = getFlowCount;
            this.getFlowHandle = getFlowHandle;
            this.createFlow = createFlow;
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                flows.Clear();
            }
        }

        // Scan the current collection of SRCs, creating and adding to our private
        // collection as needed, and removing any that no longer exist in the process.
        public bool Refresh()
        {
            lock (syncRoot)
            {
                // A count of zero empties the collection and reports a change only if flows were
                // present before.
                var count = getFlowCount.Invoke();
                if (count == 0)
                {
                    var hadFlows = flows.Count > 0;
                    flows.Clear();
                    return hadFlows;
                }

                var newFlows = new Dictionary<uint, TFlow>();
                var changed = false;
                for (ushort index = 0; index < count; index++)
                {
                    var handle = getFlowHandle.Invoke(index);
                    // A zero handle means the slot is empty. It is counted as a change and left
                    // out of the new set.
                    if (handle.ToInt64() == 0L)
                    {
                        changed = true; // There was a change to the topology.
                        continue;
                    }

                    TFlow flow;
                    // Positions are looked up by index, not by handle. The handle comparison below
                    // detects a different flow sitting at a known position.
                    if (flows.ContainsKey(index)) // We've seen this SRC before.
                    {
                        flow = this.flows[index];
                        if (flow.GetId() == handle)
                        {
                            // A known flow is reused, and the refresh of its properties decides
                            // whether it counts as a change.
                            changed |= flow.RefreshProperties(); // Possibly get a new ActiveChannelCount
                        }
                        else // A different SRC is now in this position (in 'EmbList<Src>').  We will create a new object to represent it.  Shouldn't ever happen.
                        {
                            changed = true;
                            flow = this.createFlow.Invoke(handle);
                        }
                    }
                    else // We haven't seen this SRC before.  We will create a new object to represent it.
                    {
                        changed = true;
                        flow = createFlow.Invoke(handle);
                        
                    }
                    newFlows.Add(index, flow);
                }

                // When nothing changed, the old dictionary stays in place and the newly built one
                // is discarded.
                if (!changed && newFlows.Count == flows.Count) // Nothing was added and nothing was removed.
                {
                    return false; // Nothing changed.
                }

                // The old dictionary is emptied before the swap. Any flows not carried into
                // newFlows are no longer referenced by this collection.
                flows.Clear(); // Destroy all of the objects that are going away.
                this.flows = newFlows;
                return true;
            }
        }

        public delegate nint FlowHandleGetter(ushort index);

        public delegate TFlow FlowFactory(nint flowHandle);

        public delegate ushort FlowCountGetter();
    }
}
