using System;
using System.Collections.Generic;
using SolteRen;
using SolteRen.Routing;

namespace PRIRORA.DanteDotNet
{
    /// <summary>
    /// A wrapper around the Flow API calls that collects Flows into the provided dictionary.
    /// </summary>
    /// <typeparam name="TType">The type of the value.</typeparam>
    internal class FileConverter<TType> where TType : Flow
    {
        /// <summary>
        /// A callback that counts existing flows.
        /// </summary>
        public delegate ushort TemplateType();

        /// <summary>
        /// A callback that returns the flow handle at the specified index.
        /// </summary>
        public delegate IntPtr StubEditor(ushort index);

        /// <summary>
        /// A callback that takes a flow handle and returns its corresponding TFlow representation.
        /// </summary>
        /// <param name="flowHandle">The flow handle.</param>
        /// <returns>A TFlow instance.</returns>
        public delegate TType PaneLoader(IntPtr flowHandle);

        /// <summary>
        /// Keys in the flow dictionary are flow indices, not flow IDs.
        /// </summary>
        private readonly TemplateType flowCounter;

        private readonly StubEditor flowHandleGetter;

        private readonly PaneLoader flowInitializer;

        /// <summary>
        /// The flow dictionary.
        /// </summary>
        private Dictionary<uint, TType> flows = new Dictionary<uint, TType>();

        /// <summary>
        /// Guards the flows field, which ListProcess swaps for a new dictionary, so locking the
        /// dictionary itself would not be enough.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="FileConverter{TType}"/> wrapper.
        /// </summary>
        /// <param name="flowCounter">The flow counter.</param>
        /// <param name="flowHandleGetter">The flow handle getter.</param>
        /// <param name="flowInitializer">The flow initializer.</param>
        public FileConverter(TemplateType flowCounter, StubEditor flowHandleGetter, PaneLoader flowInitializer)
        {
            this.flowCounter = flowCounter;
            this.flowHandleGetter = flowHandleGetter;
            this.flowInitializer = flowInitializer;
        }

        /// <summary>
        /// Clears the collected flows.
        /// </summary>
        public void ExtractComponent()
        {
            lock (this.syncRoot)
            {
                this.flows.Clear();
            }
        }

        /// <summary>
        /// Collects the currently available flows, updating changed ones and leaving unchanged ones intact.
        /// </summary>
        /// <returns><c>true</c> if a flow was added, removed or updated; otherwise, <c>false</c>.</returns>
        public bool ListProcess()
        {
            lock (this.syncRoot)
            {
                ushort flowCount = this.flowCounter();
                // With no flows the cache is emptied, and true comes back only if flows were
                // removed.
                if (flowCount == 0)
                {
                    bool hadFlows = this.flows.Count > 0;
                    this.flows.Clear();
                    return hadFlows;
                }

                // Built from scratch so indices that no longer exist drop out when it replaces the
                // old dictionary.
                var updated = new Dictionary<uint, TType>();
                var flowsChanged = false;
                for (ushort index = 0; index < flowCount; ++index)
                {
                    IntPtr flowHandle = this.flowHandleGetter(index);
                    // A zero handle leaves that index out of the result, and counts as a change so
                    // the shrunken set gets stored.
                    if (flowHandle.ToInt64() == 0)
                    {
                        flowsChanged = true;
                        continue; // it seems that other flows can still be retrieved when error was encountered
                    }
                    TType flow;
                    if (this.flows.ContainsKey(index))
                    {
                        flow = this.flows[index];
                        // The same handle at the same index is taken as the same flow, so it is
                        // refreshed in place and not rebuilt.
                        if (flow.GetId() == flowHandle)
                        {
                            flowsChanged |= flow.RefreshProperties();
                        }
                        else
                        {
                            // A different handle at a known index makes a new flow and counts
                            // as a change.
                            flowsChanged = true;
                            flow = this.flowInitializer(flowHandle);
                        }
                    }
                    else
                    {
                        flowsChanged = true;
                        flow = this.flowInitializer(flowHandle);
                    }
                    updated.Add(index, flow);
                }

                // Keeps the old dictionary when nothing changed, so callers keep the same flow
                // instances.
                if (!flowsChanged && updated.Count == this.flows.Count)
                {
                    return false;
                }

                // Clears the old dictionary before the swap, so anyone still holding a reference
                // to it sees it empty.
                this.flows.Clear();
                this.flows = updated;
                return true;
            }
        }
    }
}
