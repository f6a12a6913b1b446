/*
 * Singleton that tracks which fader path block has focus and keeps it in step with the master
 * "FocusFaderPath" function through one control. TestConfig creates a block the first time a
 * (regularity, regular) key is asked for and caches it. At most one block is current, and a switch
 * clears AddDevice on the previous block. Focus values arriving on the control select or clear the
 * current block. A block's own select event sends its path, or no path, back out through the same
 * control.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class ProcessSerializer : Singleton<ProcessSerializer>
    {
        private DockingPaneScope currentBlock;
        /// <summary>
        /// Entries are added in TestConfig and never removed, so each key maps to a single block
        /// for the object's lifetime.
        /// </summary>
        private readonly Dictionary<Tuple<AssignerRegularity, int>, DockingPaneScope> blocks = new Dictionary<Tuple<AssignerRegularity, int>, DockingPaneScope>();

        private readonly AutoEventAssignerControl focusControl;

        public ProcessSerializer()
        {
            this.focusControl = new AutoEventAssignerControl("FaderPathBlockCtrl", AssignerRegularity.kFaderPathBlock, 0, 0);
            (this.focusControl as EventAssignerControl).DisplayChanged += new EventHandler<ValueEventArgs>(OnFocusDisplayChanged);
            (this.focusControl as EventAssignerControl).PrepareChanged += new EventHandler<PrepareEventArgs>(OnFocusPrepareChanged);
            Assigner.TheAssigner.AssignByName(this.focusControl, "FocusFaderPath", AssignerRegularity.kMaster, 0, 0, AssignerFunctionLocation.kControl);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("FaderPathBlock", true);

        /// <summary>
        /// On each prepare, sends the current block's path again so the function shows it. Nothing
        /// is sent when no block is current.
        /// </summary>
        private void OnFocusPrepareChanged(object sender, PrepareEventArgs e)
        {
            if (this.currentBlock != null)
            {
                this.focusControl.Send(new RegularityRegularValueEventArgs(this.currentBlock.Regularity, this.currentBlock.Regular));
            }
        }

        private void OnFocusDisplayChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs path = e as RegularityRegularValueEventArgs;
            if (path == null)
            {
                return;
            }
            // A regularity value of 0 clears the focus: the old block's AddDevice is cleared and
            // no block is current.
            if (path.Regularity == 0)
            {
                if (this.currentBlock != null)
                {
                    this.currentBlock.AddDevice = false;
                    this.currentBlock = null;
                }
            }
            else
            {
                // With select set to true, this creates the block if needed and sets its AddDevice
                // to true.
                DockingPaneScope block = TestConfig(path.Regularity, path.Regular, true);
                // If the block is already current, nothing changes here, because TestConfig has
                // already set its AddDevice.
                if (this.currentBlock != block)
                {
                    if (this.currentBlock != null)
                    {
                        this.currentBlock.AddDevice = false;
                    }
                    this.currentBlock = block;
                }
            }
        }

        /// <summary>
        /// Handler for a block's rootVersion event. It always returns true.
        /// </summary>
        private bool OnBlockSelectChanged(DockingPaneScope block, bool selected)
        {
            if (selected)
            {
                if (this.currentBlock != block)
                {
                    if (this.currentBlock != null)
                    {
                        this.currentBlock.AddDevice = false;
                    }
                    this.currentBlock = block;
                }
                // The path is sent even when the block was already current.
                this.focusControl.Send(new RegularityRegularValueEventArgs(block.Regularity, block.Regular));
            }
            else
            {
                // Deselecting sends no path but leaves currentBlock as it is in this method.
                this.focusControl.Send(new RegularityRegularValueEventArgs(AssignerRegularity.kNone, 0));
            }
            return true;
        }

        public DockingPaneScope TestConfig(AssignerRegularity regularity, int regular, bool select = false)
        {
            Tuple<AssignerRegularity, int> key = new Tuple<AssignerRegularity, int>(regularity, regular);
            if (!this.blocks.ContainsKey(key))
            {
                DockingPaneScope block = new DockingPaneScope("FocusFaderPath()", regular, regularity, 0,
                                                           select,
                                                           true, LedColourType.kLedColourRed);
                block.rootVersion += new DirectoryInvokerServerLayout(OnBlockSelectChanged);
                this.blocks.Add(key, block);
            }
            if (select)
            {
                // This only ever sets AddDevice to true. Clearing it is left to the focus
                // handlers.
                this.blocks[key].AddDevice = true;
            }
            return this.blocks[key];
        }
    }
}
