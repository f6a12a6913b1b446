/*
 * Acts as a DSP source for a path's legs. It registers itself as routing source 0 with the network
 * input block, and it reports each leg's output slot to subscribers of OutputSlotChanged. When the
 * scope's windowAvailable signal matches this path, the affected leg is re-evaluated and
 * subscribers are told its slot. CloneTeltanex does the same for every leg. Slots come from the
 * block returned by ExitDockingPane, with SILENCE as the fallback.
 */
namespace AudioServer
{
    using System;
    using System.Linq;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.ConsoleRouting;
    using PRIRORA.DspIO;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine.IO;

    internal class PluginQueue
        : MenuDesigner, IDspSource, IRoutable, IIndexed<int>, IHasLegs
    {
        /// <summary>
        /// Backing delegate for OutputSlotChanged. It is written only through the compare-and-swap
        /// loops below and is read once into a local before being raised.
        /// </summary>
        private EventHandler<DspSlotEventArgs> slotMemoryProvider;
        internal PluginQueue(int controlId, MenuDesigner.ResourceProvider p, TreeNodeScope n)
            : base (controlId, p, n)
        {
            n.windowAvailable += EnableSelection;
        }

        void ListDirectory()            
        {
        }

        public void CleanTreeNode()
        {
            var processingBlock = parentAddress.GetProcessingBlock(Path.ProcessingBlockType.NetworkInput);

            var networkInput = processingBlock as TextFileTable;
            // If the network input block is missing or of another type, no routing source is
            // registered.
            if (networkInput != null)
            {
                networkInput.ConnectMenuItem.RegisterRoutingSource(this, 0);
            }
        }

        public void EnableSelection(VectorAttribute ctrlId, Path.ProcessingBlockType? blockType, int instance, int index)
        {
            // There are two matching rules. With no block type, the output id must be userDataMap
            // and the instance must match. With a block type, the output id must be lastLog and
            // the block type must equal this path's own. For example, a null block type with an
            // instance equal to colorHandle and an outputID of userDataMap triggers a rebuild.
            bool needToRebuild = false;

            if (blockType == null)
            {
                if (outputID == MenuDesigner.ToolboxList.userDataMap
                    && instance == colorHandle)
                {
                    needToRebuild = true;
                }
            }
            else
            {
                if (outputID == MenuDesigner.ToolboxList.lastLog
                    && blockType.Value == windowCollection
                    && instance == colorHandle)
                {
                    needToRebuild = true;
                }
            }

            // Indices at or beyond the leg count are ignored, so a notification for leg 3 on a
            // two-leg path does nothing.
            if (needToRebuild && index < NumLegs())
            {
                CheckRegistry(index);
            }
        }

        /// <summary>
        /// Gets the output slot of a leg on this path. If leg is
        /// not supplied, '0' is asssumed.
        /// </summary>
        /// <param name="outputSlot">The output slot on this path that
        /// corresponds to the leg specified.</param>
        /// <param name="leg">The leg on this path.</param>
        /// <returns>True if the OutputSlot is valid; false otherwise.</returns>
        public bool GetDspOutputSlot(out int outputSlot, int leg = 0)
        {
            bool result = false;
            // Preset so the out value is SILENCE whenever the block lookup fails and false is
            // returned.
            outputSlot = FixedRoutes.SILENCE;

            var processingBlock = ExitDockingPane(leg);

            if (processingBlock == null)
            {
                windowCount.TraceEvent
                    ( System.Diagnostics.TraceEventType.Error, 0,
                      "GetOutputSlot: Failed to find block {0} for leg {1} of master path {2}",
                      windowCollection, leg, parentAddress);
            }
            else
            {
                result = processingBlock.RegisterNetwork(out outputSlot, colorHandle);
            }
            return result;
        }

        public event EventHandler<DspSlotEventArgs> OutputSlotChanged
        {
            add
            {
                EventHandler<DspSlotEventArgs> oldEvent;
                EventHandler<DspSlotEventArgs> currentEvent;
                EventHandler<DspSlotEventArgs> newEvent;
                // Lock-free add. The combined delegate is stored only if the field still holds the
                // value that was read. If another thread changed it in the meantime,
                // CompareExchange returns a different delegate and the loop retries.
                do
                {
                    oldEvent = slotMemoryProvider;

                    newEvent = (EventHandler<DspSlotEventArgs>)
                               Delegate.Combine(oldEvent, value);

                    currentEvent = System.Threading.Interlocked.CompareExchange
                        (ref slotMemoryProvider, newEvent, oldEvent);
                } while (currentEvent != oldEvent);
            }
            remove
            {
                EventHandler<DspSlotEventArgs> oldEvent;
                EventHandler<DspSlotEventArgs> currentEvent;
                EventHandler<DspSlotEventArgs> newEvent;
                // Same retry loop as add, using Delegate.Remove. Removing a handler that is not
                // subscribed leaves the list unchanged.
                do
                {
                    oldEvent = slotMemoryProvider;

                    newEvent = (EventHandler<DspSlotEventArgs>)
                               Delegate.Remove(oldEvent, value);

                    currentEvent = System.Threading.Interlocked.CompareExchange
                        (ref slotMemoryProvider, newEvent, oldEvent);
                } while (currentEvent != oldEvent);
            }
        }

        void CheckRegistry(int leg)
        {
            // Read once so a concurrent unsubscribe cannot clear the handler between the test and
            // the call. The slot is looked up only when a listener exists.
            EventHandler<DspSlotEventArgs> eh = slotMemoryProvider;
            if (eh != null)
            {
                int outputSlot;
                GetDspOutputSlot(out outputSlot, leg);

                eh(this, new DspSlotEventArgs(leg, outputSlot));
            }
        }

        protected override void CloneTeltanex()
        {
            for (int leg = 0; leg < NumLegs(); ++leg)
            {
                CheckRegistry(leg);
            }
        }

        /// <summary>
        /// Maps the regularity to its master regularity, keeping it unchanged if it is already a
        /// master. Builds one route point, with index 0, per function returned by EditTeltanex.
        /// </summary>
        static public NamedRoutePoint[] BuildProcess(AssignerRegularity regularity)
        {
            return EditTeltanex(AssignerRegularityHelper.IsMasterRegularity(regularity)
                                       ? regularity
                                       : AssignerRegularityHelper.GetMasterRegularity(regularity))
                .Select(function => new NamedRoutePoint(function.lockCache, function.userDataMap, 0)).ToArray();
        }
    }
}
