/*
 * Manages one audio path's DSP allocation and reports its blocks' events to subscribers. SortMenu
 * allocates every ControlTree block that is not deactivated, after checking each with the optional
 * per-type limiter from the PageToken set by SaveIcon. ProcessControl releases those blocks, and
 * ReplaceConfig brings a single block into line with the path's allocated state. All three hold
 * the same lock, which ExitImage exposes to callers. Handlers wired in the constructor turn
 * nodeInitialized and reasonAvailable callbacks from BitmapSettings blocks into this class's typed
 * events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class BuilderInvoker : Path
    {
        public delegate void BitmapService(BuilderInvoker sender);
        public const int cancelCache = 0;

        /// <summary>
        /// Subscribes to events only on blocks that are BitmapSettings; other blocks get no
        /// handlers, so they never raise addressCount or lastReason here.
        /// </summary>
        public BuilderInvoker(AssignerRegularity nameToken, int reasonCount) : base(nameToken, reasonCount)
        {
            DeactivatedBlockReporter = null;
            _dspAllocated = false;

            foreach (ProcessingBlock processingBlock in AllProcessingBlocks)
            {
                if (processingBlock is BitmapSettings audioProcessingBlock)
                {
                    audioProcessingBlock.nodeInitialized += DisposeNode;
                    audioProcessingBlock.reasonAvailable += RemoveBookmark;
                }
            }
        }

        protected static ClientOptions AddIcon
        {
            get
            {
                // Throws through the assert when no builder was registered or the registered one
                // is not a ClientOptions.
                ClientOptions builder = ProcessingBlockBuilder as ClientOptions;
                PriroraAssert.Assert(builder != null, "SignalFlowPath.SignalFlowPathProcessingBlockBuilder hasn't been registered, or registered object isn't ISignalFlowPathProcessingBlockBuilder");
                return builder;
            }
        }

        public event Action cancelID;
        private void EditXmlFile()
        {
            // Copying the event to a local before the null check means a subscriber that
            // unsubscribes on another thread cannot make the invoke hit null; the other raisers
            // below use the same pattern.
            Action handler = cancelID;
            handler?.Invoke();
        }

        public event EventHandler previousPath;
        public void DetachTreeNode(ProcessingBlockType? nameToken = null)
        {
            // The event is raised before any block is passed on. When a type is given but not
            // found, the event is the only effect.
            EventHandler handler = previousPath;
            handler?.Invoke(this, EventArgs.Empty);

            if (nameToken != null)
            {
                if (AllProcessingBlockTypesAndBlocks.TryGetValue( nameToken.Value, out ProcessingBlock processingBlock ))
                    DeploymentEditor.OrderResource( processingBlock );
            }
            else
            {
                foreach (ProcessingBlock processingBlock in AllProcessingBlocks)
                    DeploymentEditor.OrderResource( processingBlock );
            }
        }

        public event BitmapService fontSet;

        private void PrintPane()
        {
            BitmapService handler = fontSet;
            handler?.Invoke(this);
        }

        public event BitmapService lineSet;

        private void OpenWindow()
        {
            BitmapService handler = lineSet;
            handler?.Invoke(this);
        }


        public delegate void ProjectType(BuilderInvoker sender, ProcessingBlockType processingBlockType, int ioNum);

        public event ProjectType lastReason;

        private void FreePackage(ProcessingBlockType nameToken, int reasonCount)
        {
            ProjectType handler = lastReason;
            handler?.Invoke(this, nameToken, reasonCount);
        }

        public event ProjectType addressCount;

        private void QuoteBitmap(ProcessingBlockType nameToken, int reasonCount)
        {
            ProjectType handler = addressCount;
            handler?.Invoke(this, nameToken, reasonCount);
        }

        private bool _dspAllocated = false;
        private MethodCollection _limiter;
        public bool LoadMenuItem => _dspAllocated;

        public MethodCollection DeactivatedBlockReporter
        {
            get => _limiter;
            private set => _limiter = value;
        }

        private readonly object _dspAllocationSyncObject = new object();

        private PageToken _configManager;

        public void SaveIcon(PageToken nameToken)
        {
            _configManager = nameToken;
        }

        /// <summary>
        /// Returns null when SaveIcon has not been called; callers then skip the limit check and
        /// treat the block as unlimited.
        /// </summary>
        private ConfigLayout FreeBookmark(ProcessingBlockType nameToken)
        {
            ConfigLayout result = null;
            if (_configManager != null)
                result = _configManager.IncreaseProject(Regularity, nameToken);
            return result;
        }

        protected override bool BlockFunctionsShouldBeEnabled(ProcessingBlockType blockType)
        {
            // A null DeactivatedBlockReporter counts as nothing deactivated, so only the base rule
            // applies.
            return base.BlockFunctionsShouldBeEnabled(blockType) &&
                   (DeactivatedBlockReporter == null || !DeactivatedBlockReporter.CheckTextFile(blockType));
        }

        /// <summary>
        /// Returns false with a null message when the path is already allocated. Otherwise the flag
        /// is set at once, and each ControlTree block is tried even after an earlier failure, so
        /// the result is the AND of all attempts.
        /// </summary>
        public bool SortMenu(out string nameToken )
        {
            bool result = true;
            nameToken = null;

            lock (_dspAllocationSyncObject)
            {
                if (_dspAllocated)
                {
                    s_trace.TraceEvent( TraceEventType.Error, 0, "Attempt to Allocate DSP for Path {0}, but already allocated", this );
                    result = false;
                    goto exit;
                }

                _dspAllocated = true;

                foreach (KeyValuePair<ProcessingBlockType,ProcessingBlock> kvp in AllProcessingBlockTypesAndBlocks)
                {
                    if ( kvp.Value is ControlTree processingBlock )
                    {
                        ProcessingBlockType processingBlockType = kvp.Key;

                        // Deactivated blocks are skipped entirely: they are neither checked
                        // against the limiter nor allocated.
                        if (DeactivatedBlockReporter != null && DeactivatedBlockReporter.CheckTextFile(processingBlockType))
                            continue;

                        bool limiterFail = false;

                        ConfigLayout limiter = FreeBookmark( processingBlockType );
                        if (limiter != null)
                            limiterFail = !limiter.CopyCondition(this, processingBlockType );

                        if (limiterFail)
                        {
                            result = false;
                            // The ?? keeps only the first limiter failure's text; later ones still
                            // set result to false.
                            nameToken = nameToken ?? "Insufficient " + processingBlockType.ToDescription() + " blocks available";
                        }
                        else if (processingBlock.SortMenu())
                        {
                        }
                        else
                        {
                            // A block allocation failure is only traced, and nameToken is left
                            // unchanged, so callers can get false with a null message.
                            result = false;
                            s_trace.TraceEvent( TraceEventType.Error, 0, "Path {0} failed to allocate block {1}", this,
                                                processingBlock );
                        }
                    }
                }
            }
exit:
            return result;
        }

        /// <summary>
        /// For each ControlTree block, the limiter's IncreaseProject runs before the block's own
        /// ProcessControl. The flag is cleared last, still under the lock, so SortMenu cannot start
        /// halfway through a release.
        /// </summary>
        public void ProcessControl()
        {
            lock (_dspAllocationSyncObject)
            {
                foreach (KeyValuePair<ProcessingBlockType,ProcessingBlock> kvp in AllProcessingBlockTypesAndBlocks)
                {
                    if ( kvp.Value is ControlTree processingBlock )
                    {
                        ProcessingBlockType processingBlockType = kvp.Key;

                        ConfigLayout limiter = FreeBookmark( processingBlockType );
                        limiter?.IncreaseProject( this, processingBlockType );

                        processingBlock.ProcessControl();
                    }
                }

                _dspAllocated = false;
            }
        }

        /// <summary>
        /// The type lookup and the cast happen outside the lock; only the allocation decision is
        /// locked.
        /// </summary>
        public bool ReplaceConfig(ProcessingBlockType nameToken)
        {
            bool result = true;

            if (!AllProcessingBlockTypesAndBlocks.TryGetValue( nameToken, out ProcessingBlock processingBlock ))
            {
                s_trace.TraceEvent( TraceEventType.Error, 0, "UpdateBlockDspAllocation for Path {0} couldn't find block {1}.", this, nameToken);
                result = false;
                goto exit;
            }

            if (!( processingBlock is BitmapSettings audioProcessingBlock ))
            {
                s_trace.TraceEvent( TraceEventType.Error, 0, "UpdateBlockDspAllocation for Path {0} block {1} isn't AudioProcessingBlock.", this, processingBlock);
                result = false;
                goto exit;
            }
            lock (_dspAllocationSyncObject)
            {
                bool blockDisabled = DeactivatedBlockReporter != null && DeactivatedBlockReporter.CheckTextFile(nameToken);

                // Example: with the path allocated and the block not deactivated,
                // needsDspConnections is true; if the block reports no allocation, the first
                // branch reserves and allocates it. If the path was released or the block became
                // deactivated while it still holds DSP, the second branch releases it. In the
                // other two combinations nothing changes and the result stays true.
                bool needsDspConnections = _dspAllocated && !blockDisabled;

                bool dspAllocated = audioProcessingBlock.LoadMenuItem();

                ConfigLayout limiter = FreeBookmark( nameToken );

                if (needsDspConnections && !dspAllocated)
                {
                    if (limiter != null)
                        result = limiter.CopyCondition(this, nameToken );

                    // Leaving with goto exits the lock block, and the lock is released as the C#
                    // lock statement guarantees.
                    if (!result)
                        goto exit;

                    result = audioProcessingBlock.SortMenu();

                    if (limiter != null && !result)
                    {
                        // If the block fails to allocate after CopyCondition succeeded,
                        // IncreaseProject is called so the limiter sees the same call pair as a
                        // release.
                        limiter.IncreaseProject(this, nameToken );

                        s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateBlockDspAllocation failed to get DSP for Path {0} block {1} despite reserving in limiter.", this, processingBlock );
                    }
                }
                else if (dspAllocated && !needsDspConnections)
                {
                    limiter?.IncreaseProject( this, nameToken );

                    audioProcessingBlock.ProcessControl();
                }
            }
exit:
            return result;
        }

        // Bypass doesn't affect AudioEngine connections, so doesn't need Dynamic DSP
        public void JoinAssistant(ProcessingBlockType nameToken, bool reasonCount)
        {
            if (!AllProcessingBlockTypesAndBlocks.TryGetValue( nameToken, out ProcessingBlock processingBlock ))
            {
                s_trace.TraceEvent( TraceEventType.Error, 0, "SetBlockRouteBypass for Path {0} couldn't find block {1}.", this, nameToken);
                return;
            }

            if (!(processingBlock is BitmapSettings audioProcessingBlock ))
            {
                s_trace.TraceEvent( TraceEventType.Error, 0, "SetBlockRouteBypass for Path {0} block {1} isn't AudioProcessingBlock.", this, processingBlock);
                return;
            }

            // True maps to EditMenu(0, 0) and false to FindXmlFile(0). Both run without the
            // allocation lock.
            if (reasonCount)
                audioProcessingBlock.EditMenu(0, 0);
            else
                audioProcessingBlock.FindXmlFile(0);
        }

        /// <summary>
        /// Returns the object SortMenu, ProcessControl and ReplaceConfig lock on, so outside code
        /// that locks it cannot overlap with those calls.
        /// </summary>
        public object ExitImage()
        {
            return _dspAllocationSyncObject;
        }

        private void ShowDomain()
        {
            if ( GetProcessingBlock(  ProcessingBlockType.ProcessingOrderBlock ) is OutlineContext inputGainBlock )
                inputGainBlock.CheckPath();
        }

        private void FormatDomain(BitmapSettings nameToken = null)
        {
            if ( GetProcessingBlock(  ProcessingBlockType.ProcessingOrderBlock ) is OutlineContext inputGainBlock )
                inputGainBlock.BatchBuildForm(nameToken);
        }

        /// <summary>
        /// Because this uses new rather than override, a call made through a base Path reference
        /// runs the base ConnectGroup and raises neither event.
        /// </summary>
        public new void ConnectGroup()
        {
            EditXmlFile();
            PrintPane();
        }

        private void DisposeNode(BitmapSettings nameToken, int reasonCount)
        {
            // Blocks not known to this path map to InvalidBlock and raise nothing.
            ProcessingBlockType processingBlockType = GetProcessingBlockType(nameToken);

            if (processingBlockType != ProcessingBlockType.InvalidBlock)
            {
                QuoteBitmap(processingBlockType, reasonCount);

                // lineSet is raised in addition to addressCount, and only when the block is the
                // one ListNode reports.
                if (processingBlockType == ListNode())
                    OpenWindow();
            }
        }
        private void RemoveBookmark(BitmapSettings nameToken, int reasonCount)
        {
            ProcessingBlockType processingBlockType = GetProcessingBlockType(nameToken);

            if (processingBlockType != ProcessingBlockType.InvalidBlock)
            {
                FreePackage(processingBlockType, reasonCount);

                // Only a zero count leads on. The last block in processing order raises fontSet,
                // and any other block is passed to the ProcessingOrderBlock's BatchBuildForm.
                if (reasonCount == 0)
                {
                    if (processingBlockType == ConnectTextFile())
                        PrintPane();
                    else
                        FormatDomain(nameToken);
                }
            }
        }


        private ProcessingBlockType? _signalFlowPathProcessingBlockType;

        public ProcessingBlockType ListNode()
        {
            // The first call asks the registered builder through AddIcon and caches the answer;
            // later calls return the cached type without asking again.
            _signalFlowPathProcessingBlockType =
                _signalFlowPathProcessingBlockType ?? AddIcon.AddCommand(Regularity);
            return _signalFlowPathProcessingBlockType.Value;
        }

        public BitmapSettings QuoteNetwork()
        {
            return GetProcessingBlock( ListNode() ) as BitmapSettings;
        }

        private ProcessingBlockType ConnectTextFile()
        {
            ProcessingBlockType result = ProcessingBlockType.InvalidBlock;

            // Uses the last entry of the ProcessingOrderBlock's list as the output block. An empty
            // list makes Last() throw InvalidOperationException. A missing order block yields
            // InvalidBlock, which GetProcessingBlock is then asked for in RebuildAddin.
            if ( GetProcessingBlock(  ProcessingBlockType.ProcessingOrderBlock ) is OutlineContext inputGainBlock )
                result = inputGainBlock.EditPlugin().Last();
            else
            {
                s_trace.TraceEvent( TraceEventType.Error, 0, "GetOutputProcessingBlockType called but couldn't find processing order block for {0}", this );
            }
            return result;
        }

        public BitmapSettings RebuildAddin()
        {
            return GetProcessingBlock( ConnectTextFile() ) as BitmapSettings;
        }

        internal void GenerateDatabase(MethodCollection nameToken)
        {
            // The reporter decides which blocks SortMenu skips, so it may be swapped only while
            // the path holds no DSP.
            PriroraAssert.Assert(!LoadMenuItem, "Path.SetDeactivatedBlockReporter called whilst DspAllocated");

            DeactivatedBlockReporter = nameToken;
        }
    }
}
