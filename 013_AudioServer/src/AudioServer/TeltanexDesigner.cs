/*
 * A path meter block that chooses which slot feeds its meter and keeps that choice current as the
 * path changes. The constructor registers a meter assigner, subscribes to the assigner processor's
 * activeNames event, the parent path's block added and removed events and, when it exists, the
 * ListNode block's namesCache event. It then sets the feed and overload display once. Each handler
 * re-runs SelectDirectory only when the current target mode makes that change relevant, and
 * SelectDirectory uses ViewFile to resolve the slot. DisposeMenu and SaveFunction allocate and
 * free the DSP sample meter under the cancelList lock.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Timers;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    class TeltanexDesigner : BitmapSettings, MemoryQueue
    {
        public static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("PathMeterBlock");

        private readonly BuilderInvoker _parentPath;
        private readonly CommandLoader _assignerProcessor;
        /// <summary>
        /// Master regularity; a master block never sets a feed slot in SelectDirectory.
        /// </summary>
        private readonly bool _isMaster;
        /// <summary>
        /// The meter assigner created in the constructor; it receives the overload display mode and
        /// source info updates.
        /// </summary>
        private readonly GroupAwareMeterAssignerFunction _gAssigner;

// ReSharper disable SuggestBaseTypeForParameter - Assignable functions should always be instantiated with their implementing class type 
        public TeltanexDesigner(AssignerRegularity assignerRegularity, int assignerRegular, BuilderInvoker parentPath,
            AutoSection autoSection)
            : base(assignerRegularity, assignerRegular, autoSection, LedColourType.NotSet, false, false)
// ReSharper restore SuggestBaseTypeForParameter 
        {
            _isMaster = assignerRegularity.IsMasterRegularity();

            _parentPath = parentPath;
            AddGroupAwareFunction();

            // Create meter assigner function
            var meterAssigner =
                _gAssigner = new SolutionList("Meter", assignerRegularity, assignerRegular, 0, this, null,
                    0, DisplayAs.DisplayAsNothing);
            StoreAssignerFunction(meterAssigner);

            // Processor for this regularity; its DisposeGroup supplies the target mode
            // (CheckComponent) and the target block type (CleanAspect) that every handler and
            // ViewFile read.
            _assignerProcessor = CommandLoader.BatchBuildEmulator().ExitPackage(assignerRegularity);
            _assignerProcessor.activeNames += ResolvePage;

            parentPath.lineSet += OnProcessingBlockAdded;
            parentPath.fontSet += OnProcessingBlockRemoved;
            parentPath.addressCount += OnProcessingBlockAdded;
            parentPath.lastReason += OnProcessingBlockRemoved;

            // Only a block already present at construction is watched; a FileEditor added later
            // gets no namesCache subscription here.
            var blockIfExists = _parentPath.GetProcessingBlock(_parentPath.ListNode()) as FileEditor;
            if (blockIfExists != null)
            {
                blockIfExists.namesCache += BuildStream;
            }

            SelectDirectory();
            TestQueue(); // And refresh this now in case the target block did not exist before.
        }

        #region Properties

        /// <summary>
        /// Typed view of messageList; it reads null when messageList holds anything other than a
        /// SampleMeter.
        /// </summary>
        private SampleMeter ConnectAssembly
        {
            get => messageList as SampleMeter;
            set => messageList = value;
        }

        public override int NumOutputs
        {
            get { return 0; }
        }

        #endregion

        #region Event Handling
        /// <summary>
        /// Reuses the one-argument handler, so a namesCache change re-selects the feed only in
        /// Unassigned mode.
        /// </summary>
        private void BuildStream()
        {
            // Delegate to our existing event handler.
            OnProcessingBlockAdded(_parentPath);
        }

        /// <summary>
        /// An activeNames change may alter the target mode, so both the feed and the overload
        /// display mode are refreshed.
        /// </summary>
        private void ResolvePage()
        {
            SelectDirectory();
            TestQueue();
        }

        /// <summary>
        /// In Unassigned mode the feed comes from the path's ListNode block, so any added block may
        /// change it; other modes rely on their own handlers.
        /// </summary>
        private void OnProcessingBlockAdded(BuilderInvoker parentPath)
        {
            if (_assignerProcessor.DisposeGroup.CheckComponent == TreeNodeSite.ViewDesigner.Unassigned)
            {
                SelectDirectory();
            }
        }

        /// <summary>
        /// Assigned mode takes its block from RebuildAddin, so removals re-select the feed only in
        /// that mode.
        /// </summary>
        private void OnProcessingBlockRemoved(BuilderInvoker parentPath)
        {
            if (_assignerProcessor.DisposeGroup.CheckComponent == TreeNodeSite.ViewDesigner.Assigned)
            {
                SelectDirectory();
            }
        }

        /// <summary>
        /// Reacts only when the added block has the target type and section order 0; for example, a
        /// matching block at order 1 is ignored.
        /// </summary>
        private void OnProcessingBlockAdded(BuilderInvoker parentPath, Path.ProcessingBlockType processingBlockType, int sectionOrder)
        {
            if (_assignerProcessor.DisposeGroup.CheckComponent == TreeNodeSite.ViewDesigner.AssginedIndependntly)
            {
                if (_assignerProcessor.DisposeGroup.CleanAspect == processingBlockType && sectionOrder == 0)
                {
                    SelectDirectory();
                }
            }
        }

        /// <summary>
        /// Mirrors the added case for AssignedIndependentlyReversed mode, again only for the target
        /// type at section order 0.
        /// </summary>
        private void OnProcessingBlockRemoved(Path parentPath, Path.ProcessingBlockType processingBlockType, int sectionOrder)
        {
            if (_assignerProcessor.DisposeGroup.CheckComponent == TreeNodeSite.ViewDesigner.AssignedIndependentlyReversed)
            {
                if (_assignerProcessor.DisposeGroup.CleanAspect == processingBlockType && sectionOrder == 0)
                {
                    SelectDirectory();
                }
            }
        }
        #endregion

        #region Overrides and Overloads
        void MemoryQueue.RemoveIcon()
        {
            _gAssigner.UpdateMeterSourceInfo();
        }

        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                // Locks cancelList, the same object SaveFunction locks, so allocating and freeing
                // cannot overlap.
                ConnectAssembly = DspEngine.AddCommand.SampleMeters.Allocate();
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                //This may be called in some situations where we did not call DisposeMenu. So Check...
                if (ConnectAssembly != null)
                {
                    DspEngine.AddCommand.SampleMeters.Free(ConnectAssembly);
                }

                // Cleared even when nothing was freed, so a second call frees nothing.
                ConnectAssembly = null;
            }
        }

        #endregion

        #region Public Methods

        public void SelectDirectory()
        {
            if (!_isMaster)
            {
                //The actual meter source feed location will be another processing block, or a default value otherwise
                if (ViewFile(out var feedLocation))
                {
                    ToggleConnection(feedLocation, 0);
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Set path meter {0} feed slot to {1}", this,
                        feedLocation);
                }
                else
                {
                    // ToggleConnection is not called on this branch, so the feed is not changed
                    // here.
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "Failed to set \"{0} {1}\" Meter source as couldn't find slot.", Regularity, Regular);
                }
            }
        }

        private void TestQueue()
        {
            // The overload display mode comes from the regularity and the current target mode, so
            // it must be refreshed whenever the mode changes.
            var actType =
                CommandLoader.DisposeStream(Regularity, _assignerProcessor.DisposeGroup
                    .CheckComponent);
            _gAssigner.SetOverloadDisplayMode(actType);
        }


        /// <summary>
        /// Get the feed for the meter block - either the meter source processing block in the target processing block,
        /// or the default index otherwise.
        /// </summary>
        /// <returns>True if successful, false otherwise</returns>
        public bool ViewFile(out int sourceIndex)
        {
            // The four recognised modes form two pairs: Unassigned and AssginedIndependntly read
            // the slot with ExitComponent from a block looked up by type, while Assigned and
            // AssignedIndependentlyReversed use EditContext. Any other mode logs an error and
            // returns false with sourceIndex 0.
            var targetFinder = _assignerProcessor.DisposeGroup;
            var targetSub = targetFinder.CheckComponent;
            var success = false;
            sourceIndex = 0;

            if (targetSub == TreeNodeSite.ViewDesigner.Unassigned || targetSub == TreeNodeSite.ViewDesigner.AssginedIndependntly)
            {
                // Unassigned targets the path's ListNode block type; AssginedIndependntly targets
                // the type held in CleanAspect.
                var ptype = targetSub == TreeNodeSite.ViewDesigner.Unassigned ? _parentPath.ListNode() : targetFinder.CleanAspect;
                if (_parentPath.GetProcessingBlock(ptype) is BitmapSettings fblock)
                {
                    // Get assigner result for meter feed for the block using the input index
                    var input = 0;

                    // Only in Unassigned mode does a FileEditor supply the input index, its
                    // DeleteDomain; otherwise input 0 is used.
                    if (targetSub == TreeNodeSite.ViewDesigner.Unassigned && fblock is FileEditor re)
                    {
                        input = re.DeleteDomain;
                    }

                    success = fblock.ExitComponent(out sourceIndex, input);
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "Failed to get block {0} for Path {1}", ptype, _parentPath);
                }
            }
            else if (targetSub == TreeNodeSite.ViewDesigner.Assigned || targetSub == TreeNodeSite.ViewDesigner.AssignedIndependentlyReversed)
            {
                BitmapSettings feedBlock;
                if (targetSub == TreeNodeSite.ViewDesigner.Assigned)
                {
                    // Assigned takes its feed block from RebuildAddin rather than from a type
                    // lookup.
                    feedBlock = _parentPath.RebuildAddin();
                }
                else
                {
                    var tProcType = targetFinder.CleanAspect;
                    feedBlock = _parentPath.GetProcessingBlock(tProcType) as BitmapSettings;
                }

                if (feedBlock == null)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "Failed to find feed block for meter type {0} ({1}) on {2}", targetSub, targetFinder.CleanAspect,
                        _parentPath);
                }
                else
                {
                    success = feedBlock.EditContext(out sourceIndex, 0);
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                "Unsupported meter type {0} in {1}", targetSub, _parentPath);
            }

            // False when the block lookup failed or the block call returned false; after a failed
            // lookup sourceIndex stays 0.
            return success;
        }
        #endregion
    }
}
