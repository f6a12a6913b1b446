using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using System.ComponentModel.Composition;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Base class for blocks that share read and write groups with linked blocks. The master gives
    /// each slave a write group and a read group, taken from format information when it is known
    /// and from the slave locations otherwise.
    /// </summary>
    abstract class OptionsDesigner : BitmapSettings, MemoryQueue
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("FormatAwareProcessingBlock");

        private IEnumerable<IconQueue> formatPages;

        /// <summary>
        /// With followInitialFormat set, reception slaves read from the transmission slave's
        /// location instead of all sharing one group.
        /// </summary>
        protected OptionsDesigner(AssignerRegularity regularity, int index, AutoSection autoSection, LedColourType ledColour, bool followInitialFormat = false)
            : base(regularity, index, autoSection, ledColour)
        {
            // Must come before the event subscriptions below, which use GroupingAwareFunction.
            AddGroupAwareFunction();
            useInitialFormat = followInitialFormat;

            GroupingAwareFunction.MasterGroupsChangedEvent += GroupingAwareFunction_MasterGroupsChangedEvent;
            
            GroupingAwareFunction.SlaveGroupsChangedEvent += SlaveHasChanged;

            // The groups are first computed once format information is available, not during
            // construction.
            CallWhenFormatInfoReady(FormatInfoReady);
        }


        #region Format and Component type block
        private IFormattableProcess FormattableProcess
        {
            get { return messageList as IFormattableProcess; }
        }
        #endregion

        #region Functional Implementation
        #region Format Pages

        /// <summary>
        /// The pages are stored so that later group updates can also re-point them, and they are
        /// refreshed straight away.
        /// </summary>
        public void InsertPane(IEnumerable<IconQueue> pages)
        {
            // Stash the pages
            formatPages = pages;

            // Set it
            UpdateBlocks();
        }


        /// <summary>
        /// Subscribes to format changes only when format information exists. Without it, groups are
        /// refreshed only by grouping or page events.
        /// </summary>
        private void FormatInfoReady()
        {
            // Set it
            UpdateBlocks();

            // Watch for updates
            if (FormatInfo != null)
            {
                FormatInfo.FormatChangedEvent += FormatInfo_FormatChangedEvent;
            }
        }

        private void FormatInfo_FormatChangedEvent(FormatChangeType changeType)
        {
            // Set it
            UpdateBlocks();
        }

        #endregion
        #endregion

        /// <summary>
        /// Handle master controller changes, i.e. master class changed
        /// </summary>
        /// 
        private void GroupingAwareFunction_MasterGroupsChangedEvent(object sender, EventArgs e)
        {
            // Runs only once the block has no master left. It then uses its own process location
            // for both reading and writing.
            if (GroupingAwareFunction.GetMasterBlocks().Count == 0)
            {
                lock (cancelList)
                {
                    if (messageList != null)
                    {
                        // If this is the controller, assign the read and write locations as the location of the controller
                        uint controllerIndex = (uint)messageList.Num;

                        if (FormattableProcess != null)
                        {
                            FormattableProcess.WriteGroup = controllerIndex;
                            FormattableProcess.ReadGroup = controllerIndex;
                        }

                        // Null entries in the page list are skipped.
                        if (formatPages != null)
                            foreach (var page in formatPages.Where(candidate => candidate != null))
                                page.ReplacePage((int)controllerIndex, (int)controllerIndex);

                        traceSource.TraceEvent(TraceEventType.Verbose,
                                                   0,
                                                   "{0} {1} Reset {2} block {3} read and write groups to {4}",
                                                   Regularity,
                                                   Regular,
                                                   GetType(),
                                                   messageList.Num,
                                                   controllerIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Handle slave controller changes, i.e. slave groups changed
        /// </summary>
        ///
        private void SlaveHasChanged(object sender, EventArgs e)
        {
            UpdateBlocks();
        }

        /// <summary>
        /// Trigger a refresh of the read and write groups
        /// </summary>
        public virtual void RemoveIcon()
        {
            UpdateBlocks();
        }

        /// <summary>
        /// Read master/slaves, assign read and write locations based on those functions.
        /// </summary>
        /// 
        private void UpdateBlocks()
        {
            // Slaves that are not format-aware blocks are left out and keep their groups.
            OptionsDesigner[] slaveBlocks = (from slave in GroupingAwareFunction.GetSlaveBlocks().OfType<OptionsDesigner>() select slave).ToArray();
            uint slaveIndexCounter = 0;

            // If the Current format is known, set the blocks using that format info - otherwise, do a best-guess read/write based on the location of a slave
            uint? readLocation = null;

            // When an initial format is known, we want to set the read location to match the transmission with the initial connection type
            if (useInitialFormat == true && FormatInfo != null && FormatInfo.GetFormat() != null)
            {
                // Takes the first transmission slave. If that slave has no process yet, the search
                // stops and readLocation stays null.
                foreach (OptionsDesigner slave in slaveBlocks)
                {
                        if (slave.FormatComponent != null && slave.FormatComponent.ComponentType == FormatComponentType.Transmission)
                        {
                            ProcessBlock processBlock = slave.messageList;
                            
                            if (processBlock == null)
                                break;
                            readLocation = (uint)processBlock.Num;
                            break;
                        }
                    
                }
            }
            // When an initial format isn't known, we want to set all blocks to read from the location of the first slave
            else if (slaveBlocks.Length>0)
            {
                ProcessBlock processBlock = slaveBlocks[0].messageList;
                if (processBlock != null)
                    readLocation = (uint)processBlock.Num;
            }
            
            // Each slave's lock is held while its own process is read and written, since it may be
            // freed at the same moment.
            foreach (OptionsDesigner slave in slaveBlocks)
            {
                lock (slave.cancelList)
                {
                    if (slave.messageList != null)
                    {
                        uint slaveIndex = (uint)slave.messageList.Num;
                        uint writeGroup;
                        uint readGroup;

                        // A reception slave writes at its own location and reads from the read location found above
                        if (useInitialFormat == true && slave.FormatComponent != null && slave.FormatComponent.ComponentType == FormatComponentType.Reception)
                        {
                            writeGroup = slaveIndex;
                            // With no transmission location, a reception slave reads from its own
                            // location.
                            readGroup = readLocation ?? writeGroup;
                        }
                        // Otherwise read and write where we are "meant" to be, or fall back to the slave's own location
                        else
                        {
                            // Other slaves all share the first-found location, or use their own
                            // when none was found.
                            writeGroup = readLocation ?? slaveIndex;
                            readGroup = writeGroup;
                        }
                        if (slave.FormattableProcess != null)
                        {
                            slave.FormattableProcess.WriteGroup = writeGroup;
                            slave.FormattableProcess.ReadGroup = readGroup;
                        }
                        if (slave.formatPages != null)
                            foreach (var page in slave.formatPages.Where(i => i != null))
                                page.ReplacePage((int)writeGroup, (int)readGroup);

                        // The counter rises only for slaves that hold a process, so the indexes
                        // stay contiguous over active slaves.
                        slave.UncheckFunction(slaveIndexCounter++);

                        traceSource.TraceEvent(TraceEventType.Verbose,
                                                   0,
                                                   "{0} {1} set {2} block {3} readGroup={4}, writeGroup={5}, slave index {6}",
                                                   Regularity,
                                                   Regular,
                                                   GetType(),
                                                   slaveIndex,
                                                   readGroup,
                                                   writeGroup,
                                                   slaveIndexCounter);
                    }
                }
            }
        }

        /// <summary>
        /// Provides a method to handle changes in function...
        /// Implemented by inheriting classes to handle notifications for the specific slave type
        /// </summary>
        public virtual void UncheckFunction(uint slaveIndex)
        {
            // Does nothing beyond tracing in the base class. Subclasses override it to react to
            // their slave index.
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetFormatIndex {0}", slaveIndex);
        }
        #region Variables
        private readonly bool useInitialFormat;
        #endregion
    }
}
