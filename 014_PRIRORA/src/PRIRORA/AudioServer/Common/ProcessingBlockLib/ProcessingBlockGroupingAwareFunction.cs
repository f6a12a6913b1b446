using System;
using System.Collections.Generic;
using System.Threading;
using AudioServer.Common;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Generic function which responds to groupings of ProcessingBlocks. This class is analogous to the MasterSlaveFunction class, but gievs more information available about other ProcessingBlocks that this ProcessingBlock is linked to.
    /// </summary>
    public class ProcessingBlockGroupingAwareFunction : GenericFunction
    {
        /// <summary>
        /// Other functions of this type read this field to build their master and slave block
        /// lists.
        /// </summary>
        private readonly ProcessingBlock block;

        /// <summary>
        /// One static instance is shared as the initial value by every instance of this class.
        /// </summary>
        private static readonly ValueEventArgs initialValue = new ValueEventArgs();

        private static readonly GroupingAwareGenericAssignerFunction assignerFunction =
            new GroupingAwareGenericAssignerFunction("StaticProcessingBlockGroupingAware");

        private readonly GroupingAwareGenericGrouping grouping;

        private EventHandler masterGroupsChanged;
        private EventHandler slaveGroupsChanged;

        public ProcessingBlockGroupingAwareFunction(ProcessingBlock processingBlock) : base(initialValue, true)
        {
            block = processingBlock;
            // The grouping needs this function before it can be handed to SetFunctions; the
            // handlers are attached only after it is registered.
            grouping = new GroupingAwareGenericGrouping(this);
            SetFunctions(assignerFunction, new NoGenericStorage(this), grouping);
            grouping.MastersChanged += OnMastersChanged;
            grouping.SlavesChanged += OnSlavesChanged;
        }

        /// <summary>
        /// Gets called when a new master or slave group is added, removed or when a master member is reassigned
        /// </summary>
        public event EventHandler SlaveGroupsChangedEvent
        {
            add
            {
                // Lock-free add: if another thread replaced the delegate between the read and the
                // compare-exchange, retry with the newer delegate so no subscription is lost.
                EventHandler handler = slaveGroupsChanged;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    var value2 = (EventHandler) Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref slaveGroupsChanged, value2, comparand);
                } while (handler != comparand);
            }
            remove
            {
                // Same retry loop as add, so concurrent removes and adds cannot overwrite each
                // other.
                EventHandler handler = slaveGroupsChanged;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    var value2 = (EventHandler) Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref slaveGroupsChanged, value2, comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// Gets called when a processing block does not get a slave value, or when a slave value is removed from a master block.
        /// </summary>
        public event EventHandler MasterGroupsChangedEvent
        {
            add
            {
                // Same lock-free retry as the slave event.
                EventHandler handler = masterGroupsChanged;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    var value2 = (EventHandler) Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref masterGroupsChanged, value2, comparand);
                } while (handler != comparand);
            }
            remove
            {
                EventHandler handler = masterGroupsChanged;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    var value2 = (EventHandler) Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref masterGroupsChanged, value2, comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// Gets a list of the blocks that this block is master to.
        /// </summary>
        /// <returns></returns>
        public List<ProcessingBlock> GetMasterBlocks()
        {
            var list = new List<ProcessingBlock>();
            // Only functions of this type add a block; other grouped functions are skipped, so the
            // list can be empty.
            foreach (var function in (GenericGrouping as GroupingAwareGenericGrouping).GetMasterFunctions())
                if (function is ProcessingBlockGroupingAwareFunction blockGroupingAwareFunction)
                    list.Add(blockGroupingAwareFunction.block);
            return list;
        }

        /// <summary>
        /// Gets a list of the blocks that this block is slave to.
        /// </summary>
        /// <returns></returns>
        public List<ProcessingBlock> GetSlaveBlocks()
        {
            var list = new List<ProcessingBlock>();
            // As with masters, non-matching functions are skipped and the list may be empty.
            foreach (var function in (GenericGrouping as GroupingAwareGenericGrouping).GetSlaveFunctions())
                if (function is ProcessingBlockGroupingAwareFunction blockGroupingAwareFunction)
                    list.Add(blockGroupingAwareFunction.block);
            return list;
        }

        private void OnMastersChanged(object sender, EventArgs e)
        {
            // Forwards the grouping's sender, not this function, to subscribers.
            masterGroupsChanged?.Invoke(sender, e);
        }

        private void OnSlavesChanged(object sender, EventArgs e)
        {
            slaveGroupsChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Nothing is driven here; this function exists only to expose grouping membership.
        /// </summary>
        protected override void UpdateHardware()
        {
            //no op
        }
    }
}
