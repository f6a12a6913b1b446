using PRIRORA.NetworkTypes;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.UtilsLib;
using PRIRORA.Tempest.DanteNativeMethods;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.Gang;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;


namespace AudioServer
{
    /// <summary>
    /// Specialisation of Path:
    /// General path,
    /// PluginSite used by IATK system to define dynamicDspControl
    /// LiveInControl used by PasFileLoader to load dsp blocks
    /// </summary>
    internal class QueueSettings : Path
    {
        // Constants
        public const int nextUserData = 0;

        // Data Members
        private ProcessingBlockType? outputBlockType = null;       // Cached output processing block type of this Path.

        /// <summary>
        /// Guarded by dspLock; true between a successful entry to IncreaseActivity and the next
        /// QuotePlugin.
        /// </summary>
        private bool dspAllocated = false;                       // Indicates whether DSP Blocks have been allocated to this Path
        private DockingPaneHelper deactivatedReporter = null;            // Indicates whether this Path should be using a Patchport DSP Block (i.e. for Monitoring, and not RX/TX Paths).
        private ResourceLayout dspLimiter = null;       // Patchport limiter.

        // Some dynamic DSP allocation paraphenalia.
        private readonly Object dspLock = new object();                           // Lock for DspAllocated.

        public QueueSettings(AssignerRegularity regularity, int number)
            : base(regularity, number)
        {
            // Null means every block uses normal processing and none is treated as passthrough.
            DeactivatedBlockReporter = null;             // Use the normal DSP procBlock type. (Don't try to use Patchport procBlocks).
            dspAllocated = false;

            // Install handlers on the audio processing blocks, these get called when the blocks request servicing
            foreach (ProcessingBlock block in AllProcessingBlocks)
            {
                if (block is ControlInfo audioBlock)
                {
                    // Handlers attach only to blocks of type ControlInfo; other blocks never raise
                    // requests here.
                    audioBlock.nextFont += OnBlockMethodRequest;

                    audioBlock.optionsPosition += OnBlockSolutionRequest;
                }
            }
        }

        // Makes sure the right kind of IProcessingBlockBuilder is installed once PRIRORA.AudioServer.PathLib.Path.SetProcessingBlock is called
        protected static DiskScope SaveAddin
        {
            get
            {
                // The cast result is checked by assertion only; a failed assertion still returns
                // null to the caller.
                DiskScope posibi = Path.ProcessingBlockBuilder as DiskScope;      // This only needs to be done once, since this object holds static data about the creation of DSP Blocks
                PriroraAssert.Assert(posibi != null, "SignalFlowPath.SignalFlowPathProcessingBlockBuilder hasn't been registered, or registered object isn't ISignalFlowPathProcessingBlockBuilder");
                return posibi;
            }
        }

        /// <summary>
        /// Raised when SignalFlowPath.Initialize is called.
        /// </summary>
        public event Action captionInitialized;
        private void RaiseInitialized()
        {
            Action handler = captionInitialized;
            if (handler != null)
            {
                handler();
            }
        }
        // End of Active FlowPath InitialisationEvent


        /// <summary>
        /// Raised when ShowSlFlowSignalPath.Initialize has completed.
        /// </summary>
        public event EventHandler childLine;

        /// <summary>
        /// With a block type, only that block is published, and only if the path has it; with null,
        /// every block is published.
        /// </summary>
        public void IncreaseBitmap(ProcessingBlockType? blockType = null)   // This must be public because PathSerialiser (DAWControl) needs to call it upon load completion.
        {
            EventHandler handler = childLine;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }

            if (blockType != null)
            {
                if (AllProcessingBlockTypesAndBlocks.TryGetValue(blockType.Value, out ProcessingBlock block))
                {
                    AddinDictionary.PublishDeployment(block);
                }
            }
            else
            {
                // Do all, since blockType is null
                foreach (ProcessingBlock block in AllProcessingBlocks)
                {
                    AddinDictionary.PublishDeployment(block);
                }
            }
        }
        // End of SignalFlowPathCompleteEvent (Path.Initialize has completed)


        /// <summary>
        /// Raised when Path.OnDestroy() is called.
        /// </summary>
        public delegate void PluginSet(QueueSettings sender);
        public event PluginSet valuesID;
        private void RaiseBeingDestroyed()
        {
            PluginSet handler = valuesID;
            if (handler != null)
            {
                handler(this);
            }
        }
        // End of FlowPathIsBeingDestroyedEvent        


        /// <summary>
        /// Raised when SignalFlowPath.OnPreferencesChanged() has completed.
        /// </summary>
        public event PluginSet propStorePosition;
        private void RaisePrefsChanged()
        {
            PluginSet handler = propStorePosition;
            if (handler != null)
            {
                handler(this);
            }
        }
        // End of FlowPathPrefsChangedEvent

             
        /// <summary>
        /// This event is raised when an ProcessingBlock has issued its OptionsCallbackAction (request solution event)
        /// We get the solution from the ProcessingBlock we have 
        /// </summary>        
        public delegate void SymbolProvider(QueueSettings sender, ProcessingBlockType processingBlockType, int ioNum);
        public event SymbolProvider versionInitialized;
        private void RaiseSolutionRequest(ProcessingBlockType blockType, int ioNum) 
        {
            SymbolProvider handler = versionInitialized;
            if (handler != null)
            {
                handler(this, blockType, ioNum);
            }
        }  // used to raise a solution request

        
        
        /// <summary>
        /// This event is raised when an ProcessingBlock has issued its OptionsCallbackAction (Cmd)
        /// We get the solution from the ProcessingBlock we pass in (Assume they're all Cmds)
        /// </summary>
        public event SymbolProvider syncObjectCollection;
        private void RaiseMethodRequest(ProcessingBlockType blockType, int ioNum)
        {
            SymbolProvider handler = syncObjectCollection;
            if (handler != null)
            {
                handler(this, blockType, ioNum);
            }
        }  // used to raise a method request
        // end of "ProcBlock call me back..."


        /// <summary>
        /// Indicates whether DSP blocks have been allocated to this Path.
        /// </summary>
        public bool RegisterDisk => dspAllocated;


        /// <summary>
        /// Establishes whether this Path should be using a Patchport DSP Block
        /// or regular monitoring. (i.e. for Monitoring, and not RX/TX Paths).
        /// Allows Patchport points to pass-through normal audio processing if required.
        /// This delegate is used to determine whether a Patchport control should be being
        /// used should it have been requested, or not.
        /// </summary>
        public DockingPaneHelper DeactivatedBlockReporter
        {
            get => deactivatedReporter;
            private set => deactivatedReporter = value;
        }

        // Used by External systems to limit the number of assigned DSP blocks. (e.g. Patchport DSP blocks).
        public void SearchView(ResourceLayout limiter)
        {
            dspLimiter = limiter;
        }   // DynamicDspControl sets itself as the limiter for this Path (Called on monitor Paths via DynamicDspControl ctor)


        private ActivatorSet GetDspLimiter(ProcessingBlockType blockType)    // Patchport DSP limiter accessor. // DynamicDspControl sets it.
        {
            ActivatorSet rtn = null;    // default - no limiter, i.e. RX/TX Paths.
            if (dspLimiter != null)
            {
                rtn = dspLimiter.SelectQueue(Regularity, blockType);      // Only monitor paths have a Patchport limiter.
            }

            return rtn; 
        }
     
        protected override bool BlockFunctionsShouldBeEnabled(ProcessingBlockType blockType)
        {
            bool rtn = base.BlockFunctionsShouldBeEnabled(blockType) && (DeactivatedBlockReporter == null || !DeactivatedBlockReporter.EditDevice(blockType));   // This is how we stop Patchports from using Patchport DSP blocks when they ought to be use standard processing.                                  
            return rtn;
        }


        /// <summary>
        /// Fails at once if already allocated. Otherwise it marks the path allocated first and
        /// keeps going past per-block failures, so a false result can leave some blocks allocated
        /// and dspAllocated still true.
        /// </summary>
        public bool IncreaseActivity(out string errorMessage)   // DSP allocate (use your ProcBlocks to do work)
        {
            bool rtn = true;    // default is sucess
            errorMessage = null;

            lock (dspLock)
            {

                if (dspAllocated)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Attempt to Allocate DSP for Path {0}, but already allocated", this);
                    rtn = false;    //Failed to allocate dsp...
                }
                else
                {
                    dspAllocated = true;

                    // Allocate all ProcBlocks concerned with signal processing
                    foreach (KeyValuePair<ProcessingBlockType, ProcessingBlock> pbTypeBlock in AllProcessingBlockTypesAndBlocks)
                    {
                        if (pbTypeBlock.Value is SelectionInfo selectionBlock)
                        {
                            ProcessingBlockType pbType = pbTypeBlock.Key;      // Method scope to avoid anon problems below...
                            // need to get ActivatorSet (Patchport DSP limiter/permitter) for this monitor Path.
                            if (DeactivatedBlockReporter == null || !DeactivatedBlockReporter.EditDevice(pbType))      // Do not allocate dsp if we should be in passthrough
                            {
                                bool reservedDspResource = false;

                                ActivatorSet aset = GetDspLimiter(pbType);
                                if (aset != null)
                                {
                                    // A limiter refusal sets the flag that skips the block's own
                                    // allocation.
                                    reservedDspResource = !aset.AllocateImage(this, pbType);
                                }

                                if (reservedDspResource)
                                {
                                    rtn = false;
                                    // Only the first limiter refusal is reported in the message.
                                    if (errorMessage == null) errorMessage = "Insufficient " + pbType.ToDescription() + " blocks available";     // Only interested in 1st error!!
                                } else {

                                    if (!selectionBlock.IncreaseActivity()) // use ProcBlock's method to allocate
                                    { 
                                        rtn = false;    //Failed to allocate dsp...
                                        s_trace.TraceEvent(TraceEventType.Error, 0, "Path {0} failed to allocate block {1}", this, selectionBlock);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return rtn;
        }


        /// <summary>
        /// Releases every selection block and its limiter reservation whether or not each was
        /// allocated, then clears the flag.
        /// </summary>
        public void QuotePlugin()      // DSP deallocate (free yr ProcBlocks)
        {
            lock (dspLock)
            {
                foreach (KeyValuePair<ProcessingBlockType, ProcessingBlock> pbTypeBlock in AllProcessingBlockTypesAndBlocks)
                {
                    if (pbTypeBlock.Value is SelectionInfo selectionBlock)
                    {
                        ProcessingBlockType pbType = pbTypeBlock.Key;                            // Method scope to avoid anon problems below...
                        ActivatorSet aset = GetDspLimiter(pbType);
                        if (aset != null)
                        {
                            aset.SelectQueue(this, pbType);                                     // Tell current allocator we've released our resources.
                        }

                        selectionBlock.QuotePlugin();
                    }
                }

                dspAllocated = false;
            }    
        }
        
        /// <summary>
        /// Updates the specified DSP block to reflect the new state of its hardware DSP dependency. If signal flow changes, this should be called.
        /// Note: This step is the final DSP support step (Prefs first DSP limiting, then DSP blocck).
        /// Also note: If we fail, we leave in original state.
        /// </summary>
        public bool HideXmlFile(ProcessingBlockType blockType)       // Used by ProcessingBlockDspController to (attempt to) get DSP resource allocated indirectly via SignalFlowPath's DSP state.
        {
            bool rtn = true;

            if (!AllProcessingBlockTypesAndBlocks.TryGetValue(blockType, out ProcessingBlock block))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateBlockDspAllocation for Path {0} couldn't find block {1}.", this, blockType);
                rtn = false;
            } else {

                if (!(block is ControlInfo cont))
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateBlockDspAllocation for Path {0} block {1} isn't AudioProcessingBlock.", this, block);
                    rtn = false;
                } else {

                    lock (dspLock)
                    {
                        bool passthrough = DeactivatedBlockReporter != null && DeactivatedBlockReporter.EditDevice(blockType);       // Determine whether we're in passthrough mode for this path...

                        // A block should hold DSP only while the whole path is allocated and the
                        // block is not in passthrough.
                        bool shouldUseDsp = dspAllocated && !passthrough;      // ... and whether we should be using dsp

                        bool usingDsp = cont.RegisterDisk();

                        ActivatorSet aset = GetDspLimiter(blockType);      // will be null unless its a monitorInControl.

                        if (shouldUseDsp && !usingDsp)
                        {

                            // let the limiter prefs veto it first, also sets count....
                            if (aset != null)
                            {
                                // The limiter is asked before the block, so a refusal costs no DSP
                                // resource.
                                rtn = aset.AllocateImage(this, blockType); // Asks Patchport limiter, for each Patchport-compliant procBlocks.
                            }

                            if (rtn)
                            {
                                rtn = cont.IncreaseActivity(); // to get a DSP resource...

                                if (!rtn && aset != null)
                                {
                                    // Failed to get a resource ... so tell the limiter, we couldn't use it afterall!!!
                                    aset.SelectQueue(this, blockType);
                                    s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateBlockDspAllocation failed to get DSP for Path {0} block {1} despite reserving in limiter.", this, block);
                                }
                            }
                        }
                        else if (usingDsp && !shouldUseDsp)
                        {
                            // Release DSP resource
                            if (aset != null)
                            {
                                aset.SelectQueue(this, blockType);    // Tell limiter we've release the resource...
                            }

                            // The limiter is told before the block is freed, mirroring the reverse
                            // of allocation.
                            cont.QuotePlugin();
                        }
            
                        // else if (shouldUseDsp == usingDsp) Treat as no action.
                    }
                }
            }
            return rtn;
        }


        public void CloseQueue(ProcessingBlockType blockType, bool routeBypass)
        {
            if (!AllProcessingBlockTypesAndBlocks.TryGetValue(blockType, out ProcessingBlock block))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SetBlockRouteBypass for Path {0} couldn't find block {1}.", this, blockType);
            } else {

                if (!(block is ControlInfo cont))
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "SetBlockRouteBypass for Path {0} block {1} isn't AudioProcessingBlock.", this, block);
                } else {

                    if (routeBypass)
                    {
                        cont.NavigateOptions(0, 0);
                    }
                    else
                    {
                        cont.ResolveXmlFile(0);
                    }
                }
            }
        }

        public object GenerateQueue()
        {
            // Exposes the internal lock so other code can hold it across DSP state changes.
            return dspLock;              // Hook used by DawIOControl::InsertBundle
        }


        private void UpdateMixerBlock(ControlInfo block = null)
        {
            TeltanexQueue iatk = GetProcessingBlock(ProcessingBlockType.MainMixerIATK) as TeltanexQueue;
            if (iatk != null)
            {
                iatk.BuildCommand(block);
            }
        }

        public void OpenEmulator()
        {
            RaiseInitialized();

            RaiseBeingDestroyed();
        }


        private void OnBlockMethodRequest(ControlInfo audioProcBlock, int ioNum)      // Respond to ProcBlock requests for a solution
        {
            ProcessingBlockType pbType = GetProcessingBlockType(audioProcBlock);                 // determine ProcBlockType from source ProcessingBlock            
            if (pbType != ProcessingBlockType.Unknown)
            {
                RaiseMethodRequest(pbType, ioNum);

                //Now do Path level stuff....
                if ((pbType == ExtractNode()))
                {
                    RaisePrefsChanged();               // Tell DawControl, so it can update the RxChConnectIndicator, and RX_CH_CONN InternalEntity
                }
            }
        }


        private void OnBlockSolutionRequest(ControlInfo audioProcBlock, int ioNum)      // Respond to ProcBlock requests to be serviced, i.e. something's changed(!)
        {
            ProcessingBlockType pbType = GetProcessingBlockType(audioProcBlock);                 // determine ProcBlockType from source ProcessingBlock            
            if (pbType != ProcessingBlockType.Unknown)
            {
                RaiseSolutionRequest(pbType, ioNum);

                // Only io number 0 triggers path-level handling.
                if (ioNum == 0)
                {
                    if (pbType == GetProcessingOrderOutputType())
                    {
                        RaiseBeingDestroyed();
                    }
                    else  // Not for bundle/Path outputs, but for dsp related changes...
                    {
                        UpdateMixerBlock(audioProcBlock);          // For LiveOutControl, only on processing blocks that draw on config ('dsp').
                    }
                }
            }
        }


        public ProcessingBlockType ExtractNode()          // Find out what the 'Daws' output processingBlock type is.
        {
            if (!outputBlockType.HasValue)
            {
                // Looked up once and cached; later calls return the cached type.
                outputBlockType = SaveAddin.FindStore(Regularity);
            }

            return outputBlockType.Value;
        }


        public ControlInfo HideTeltanex()
        {
            return GetProcessingBlock(ExtractNode()) as ControlInfo;
        }


        private ProcessingBlockType GetProcessingOrderOutputType()          // Find out what the 'point path' output processingBlock type is.
        {
            ProcessingBlockType rtn = ProcessingBlockType.Unknown;               // Reset ret for subsequent failure

            TeltanexQueue ppOrder = GetProcessingBlock(ProcessingBlockType.MainMixerIATK) as TeltanexQueue;      // hardcoded for LiveOutControl only.
            if (ppOrder == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetOutputProcessingBlockType called but couldn't find processing order block for {0}", this);
            }
            else
            {
                // The last entry of the processing order is taken as the output; Last throws if
                // the order is empty.
                rtn = ppOrder.DeployPath().Last();
            }

            return rtn;
        }

        public ControlInfo ChangeXmlFile()
        {
            return GetProcessingBlock(GetProcessingOrderOutputType()) as ControlInfo;
        }
        
        /// <summary>
        /// Called by a PPBlock on a command from an EPL requesting an external limiter, after a request for a DSP resource by this Path.
        /// This causes this Path to use a Patchport Block (sort of), rather than a 'standard' block, thereby constraining the 'optional' usage of DSP.
        /// Also called by Path.Destroy() to tell managing ParamID of Path removal.
        /// </summary>
        /// <param name="deactivatedBlockReporter"></param>
        internal void OrderForm(DockingPaneHelper deactivatedBlockReporter)
        {
            // The reporter changes which blocks get DSP, so it may only be replaced while nothing
            // is allocated.
            PriroraAssert.Assert(!RegisterDisk, "Path.SetDeactivatedBlockReporter called whilst DspAllocated");      // You cannot set this when DSP has already been allocated!

            DeactivatedBlockReporter = deactivatedBlockReporter;
        }

    }

}     // end of AudioServer Namespace...
