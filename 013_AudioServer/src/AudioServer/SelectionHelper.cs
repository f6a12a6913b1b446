using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics;

using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Manages the registration and deployment of ProcessingBlocks and AudioEffects.
    /// </summary>
    internal class SelectionHelper
    {


        /// <summary>
        /// Set once in the constructor; all pool limits below are read from the manager for this
        /// rack type.
        /// </summary>
        private readonly EffectsRackType             effectsRackType;
        private readonly OutlineResolver          blockCreator;

        private readonly object syncRoot = new object();

        // LinkedList is more suitable than List because this needs an efficient way to add
        // ProcessingBlocks to the front of the queue on Registration and again on Deployment.

        private readonly LinkedList<BitmapSettings> inputBlockQueue                  = new LinkedList<BitmapSettings>();
        private readonly LinkedList<BitmapSettings> processingBlockQueue             = new LinkedList<BitmapSettings>();
        private readonly LinkedList<BitmapSettings> deployedInputBlocks                = new LinkedList<BitmapSettings>();
        private readonly LinkedList<BitmapSettings> deployedProcessingBlocks              = new LinkedList<BitmapSettings>();

        private int nextInputBlockId;
        private int nextProcessingBlockId;

        private readonly int                        minInstances;
        private readonly int                        maxInstances;
        private readonly int                        defaultNumChannels;

        private readonly int                        slotGroupSize;
        private readonly int                        numSlots;
        private readonly int                        maxInputBlocks;
        private readonly int                        maxProcessingBlocks;

        public delegate BitmapSettings OutlineResolver(AssignerRegularity regularity, int regular, int index);

        #region Public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="effectsRackType"> The <see cref="EffectsRackType"/> that this <see cref="SelectionHelper"/> wraps.
        /// </param>
        /// <param name="maxProcessingBlocks"> The maximum number of ProcessingBlocks that can be registered. </param>
        /// <param name="blockCreator">
        /// The delegate creator that returns a <see cref="BitmapSettings"/> for this specific <see cref="EffectsRackType"/>.
        /// </param>
        public SelectionHelper(EffectsRackType effectsRackType, int maxProcessingBlocks, OutlineResolver blockCreator)
        {
            this.effectsRackType                 = effectsRackType;
            this.blockCreator         = blockCreator;
            int? maxInstancesOrNull;
            TextFileEditor.IncreaseMenuItem(this.effectsRackType, out minInstances, out maxInstancesOrNull);
            // With no maximum for the rack type, one effect may take every ProcessingBlock in the
            // pool.
            maxInstances                   = maxInstancesOrNull ?? maxProcessingBlocks;
            defaultNumChannels                = TextFileEditor.FreeFunction(this.effectsRackType);
            slotGroupSize     = TextFileEditor.QuoteSelection(this.effectsRackType);
            numSlots           = TextFileEditor.AttachGroup(this.effectsRackType);
            this.maxProcessingBlocks                   = maxProcessingBlocks;
            // Each deployed effect takes one input block, so the pool never needs more of them
            // than ProcessingBlocks, nor more than the EffectsRackType regulars allow.
            maxInputBlocks            = Math.Min(maxProcessingBlocks, AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerRackSlot));
        }

        /// <summary>
        /// Accessor for the <see cref="EffectsRackType"/> associated with this <see cref="SelectionHelper"/>.
        /// </summary>
        public EffectsRackType ExitPackage                      { get { return effectsRackType; } }

        #endregion

        #region Private methods

        /// <summary>
        /// This method takes a <see cref="BitmapSettings"/> from the first <see cref="LinkedList{BitmapSettings}"/>,
        /// adds it to the front of the second, and sets its state appropriately, returning the block. If the
        /// first list is empty, null is returned.
        /// </summary>
        private static BitmapSettings FormatStream(LinkedList<BitmapSettings> source, LinkedList<BitmapSettings> destination)
        {
            // An empty queue gives null, so callers must reserve enough blocks before calling.
            if (source.Count < 1)
            {
                return null;
            }

            BitmapSettings processingBlock = source.First();
            source.RemoveFirst();
            // Taken from the front and put at the front, so the most recently used block is reused
            // first.
            destination.AddFirst(processingBlock);
            processingBlock.SetAssignerFunctionEnableState(FunctionEnableState.Enabled);
            return processingBlock;
        }

        /// <summary>
        /// This method removes a block from the second <see cref="LinkedList{BitmapSettings}"/>,
        /// adds it to the front of the first, and sets its state appropriately, returning true. If the block
        /// is not found it returns false.
        /// </summary>
        private static bool ExtractControl(BitmapSettings block, LinkedList<BitmapSettings> destination, LinkedList<BitmapSettings> source)
        {
            // Only a block found in the deployed list is moved back and disabled; an unknown block
            // leaves both lists unchanged.
            bool ret = source.Remove(block);
            if (ret)
            {
                destination.AddFirst(block);
                block.SetAssignerFunctionEnableState(FunctionEnableState.Disabled);
            }
            return ret;
        }

        /// <summary>
        /// Connect the blocks in the path together according to whether there are multiple channels registered and if
        /// a format is provided.
        /// </summary>
        /// <param name="path"> A list of <see cref="BitmapSettings"/>s that form the path to be connected. </param>
        /// <param name="numChannels"> The number of channels that are going to be used in this instance of this effect.
        /// If numChannels is greater than 1 the blocks are connected without FormatComponents.
        /// </param>
        /// <param name="format">
        /// If a format is provided and there is a single channel, the FormatComponents of the format are connected to
        /// the blocks sequentially.
        /// </param>
        private void ConnectPath(List<BitmapSettings> path, int numChannels, Format format)
        {
            // Filter to only deal blocks that "accept" the format i.e. GenericEffectBlocks
            IEnumerable<ToolboxFactory> possibleSpareFormatAcceptors = path
                .Select(x => x.FormatComponentInfo)
                .OfType<ToolboxFactory>();

            // Multi-channel effects never take a format even when one is given.
            if (format == null || numChannels > 1)
            {
                // No format so just connect them sequentially
                foreach (ToolboxFactory possibleSpareFormatAcceptor in possibleSpareFormatAcceptors)
                {
                    possibleSpareFormatAcceptor.NavigateQueue(null, 0);
                }
            }
            else
            {
                // Otherwise first connect them using spare space.
                if (format.NumComponents != path.Count)
                {
                    // The size mismatch is only logged; Zip below stops at the shorter list, so
                    // extra blocks or components are left unconnected.
                    TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Error, 0,
                        "Attempt to set slave FormatComponents, but format size {0} doesn't match num blocks {1}",
                        format.NumComponents, path.Count);
                }

                IEnumerable<NodeScope<FormatComponent, int>> slaveFormatData = format.FormatComponents
                    .Select((x, i) => new NodeScope<FormatComponent, int>(x, i));

                // Double zip to get formatComponents and slaveFormatIndex associated with each block.
                foreach (RegistryAttribute<ToolboxFactory, NodeScope<FormatComponent, int>> zipped in possibleSpareFormatAcceptors.Zip(slaveFormatData, (x, y) => new RegistryAttribute<ToolboxFactory, NodeScope<FormatComponent, int>>(x, y)))
                {
                    // Each block gets the component at its own position, so block 0 gets component
                    // 0 with legNum 0.
                    zipped.curFormatter.NavigateQueue(zipped.curFormatData.formatComponent, zipped.curFormatData.legNum);
                }
            }
        }

        private void SearchVector(BitmapSettings formatAcceptor, Format format, int numComponents)
        {
            if (formatAcceptor == null)
            {
                return;
            }

            // Only input blocks whose FormatInfo is a FileStack take the format; others are
            // ignored.
            FileStack processingBlockFormatAcceptor = formatAcceptor.FormatInfo as FileStack;
            if (processingBlockFormatAcceptor != null)
            {
                processingBlockFormatAcceptor.NavigateQueue(format, numComponents);
            }
        }

        private bool EditSymbol(int count, ref int nextId, int maxId, LinkedList<BitmapSettings> queue, bool isInputBlock)
        {
            AssignerRegularity regularity = isInputBlock ? AssignerRegularity.PerRackSlot : AssignerRegularity.PerRackObject;

            int firstCreate, lastCreate, numToCreate;
            List<BitmapSettings> newBlocks;

            // Can only add up to maxId - nextId so adjust count accordingly.
            lock (syncRoot)
            {
                // Clamp to the ids still free, so asking for 5 with nextId 8 of maxId 10 creates
                // only 2, and a full pool creates none; reserving ids under the lock lets two
                // callers never build the same id.
                numToCreate = Math.Min(count, maxId - nextId);
                // Ids are counted from zero here but block ids start at the regularity's minimum,
                // so with a minimum of 1 and nextId 8 the first new block is 9.
                firstCreate = nextId + AssignerRegularityHelper.Min(regularity);
                lastCreate = firstCreate + numToCreate - 1;
                nextId += numToCreate;
            }

            // Blocks are built outside the lock so the delegate and the constructors run without
            // holding syncRoot; only the queue append needs it.
            newBlocks = new List<BitmapSettings>(numToCreate);

            for (int encodingOffset = firstCreate; encodingOffset <= lastCreate; encodingOffset++)
            {
                BitmapSettings processingBlock = blockCreator(regularity, encodingOffset, 0);
                newBlocks.Add(processingBlock);

                if (isInputBlock)
                {
                    // The FileStack is constructed only for what it does to the block it is given;
                    // the reference is not kept.
                    new FileStack(processingBlock);
                }
                else
                {
                    new ToolboxFactory(processingBlock);
                }
            }

            lock (syncRoot)
            {
                foreach (BitmapSettings processingBlock in newBlocks)
                {
                    queue.AddLast(processingBlock);
                }
            }
            // False when the pool ran out before count blocks could be made, which stops the retry
            // loop in the public DeploySymbol.
            return numToCreate == count;
        }

        /// <summary>
        /// Attempts to deploy an effect of numInstances ProcessingBlocks together with one input block taken from the
        /// queues. Any blocks that are taken are placed at the front of the deployed lists; if the deployment fails
        /// they are returned to the queues.
        /// </summary>
        /// <param name="numInstances"> The number of instances to deploy. </param>
        /// <param name="numChannels">
        /// The number of channels the effect will work on. If this is null the default for the effect type is used.
        /// If this is greater than 1 the format is not wired to the blocks.
        /// </param>
        /// <param name="deployedEffect"> The effect that was created, or null on failure. </param>
        /// <param name="applyFormat"> Indicates whether each new block must accept its format. </param>
        /// <param name="format">
        /// A format to be connected to the blocks. If this is null the blocks will be wired together sequentially.
        /// </param>
        /// <param name="missingInputBlocks"> The number of input blocks that were missing. </param>
        /// <param name="missingProcessingBlocks"> The number of ProcessingBlocks that were missing. </param>
        /// <param name="resetSnapshotFunctions">
        /// Indicates whether GenericFunctions with snapshot storage are reset on the input block.
        /// </param>
        /// <param name="resetShowfileFunctions">
        /// Indicates whether GenericFunctions with showfile storage are reset on the input block.
        /// </param>
        /// <param name="resetOtherFunctions">
        /// Indicates whether all other GenericFunctions are reset on the input block.
        /// </param>
        /// <returns>
        /// True if succesful and a valid newly created effect of numInstances instances is returned in deployedEffect.
        /// False if unable to deploy enough blocks or if the format could not be applied.
        /// </returns>
        private bool DeploySymbol(int numInstances, int? numChannels, out VectorList deployedEffect, bool applyFormat, Format format,
            out int missingInputBlocks, out int missingProcessingBlocks, bool resetSnapshotFunctions = true, bool resetShowfileFunctions = true, bool resetOtherFunctions = true)
        {                     
            // The checks run in order, so at most one of missingInputBlocks and
            // missingProcessingBlocks is set per attempt.
            bool enoughBlocksAndComponents = true;
            missingInputBlocks              = 0;
            missingProcessingBlocks              = 0;
            MultiAudioProcessingBlock effect   = null;
            BitmapSettings formatAcceptor      = null;
            List<BitmapSettings> newBlocks     = new List<BitmapSettings>();

            lock (syncRoot)  // make sure nothing can change while we are trying to rack
            {
                // check that there are enough blocks and ins and outs and format components.
                if (numInstances < minInstances || numInstances > maxInstances)
                {
                    // An instance count out of range leaves both missing counts at zero, which the
                    // public DeploySymbol reads as a reason to stop retrying.
                    enoughBlocksAndComponents = false;
                }
                else if (inputBlockQueue.Count < 1)
                {
                    missingInputBlocks = 1;
                    enoughBlocksAndComponents = false;
                }
                else if (processingBlockQueue.Count < numInstances)
                {
                    // Reports the shortfall, e.g. 3 wanted with 1 queued gives 2 to create.
                    missingProcessingBlocks = numInstances - processingBlockQueue.Count;
                    enoughBlocksAndComponents = false;
                }
                else
                {
                    // Get our Formatter and blocks.
                    formatAcceptor = FormatStream(inputBlockQueue, deployedInputBlocks);
                    if(formatAcceptor != null)
                    {
                        // Disconnect the GenericFunctions of the formatter according to their storage type.
                        foreach(GenericFunction genericFunction in formatAcceptor.AllGenericFunctions)
                        {    // What we do depends on the type of storage.
                            bool reset;
                            if (genericFunction.GenericStorage is SnapshotStorageGenericStorage)
                            {
                                reset = resetSnapshotFunctions;
                            }
                            else if (genericFunction.GenericStorage is ShowfileStorageGenericStorage)
                            {
                                reset = resetShowfileFunctions;
                            }
                            else
                            {
                                reset = resetOtherFunctions;
                            }

                            if (reset)
                            {
                                genericFunction.Reset();    // reset to empty, i.e. disconnect.
                            }
                        }
                    }

                    // The earlier count check makes sure FormatStream never returns null here.
                    for (int encodingOffset = 0; encodingOffset < numInstances; encodingOffset++)
                    {
                        newBlocks.Add(FormatStream(processingBlockQueue, deployedProcessingBlocks));
                    }

                    // Connect all inputs to silence before connecting the path.
                    foreach (BitmapSettings block in newBlocks)
                    {
                        for (int i = 0; i < block.NumInputs; i++)
                        {
                            // Inputs go to silence first so no input keeps an old route from an
                            // earlier deployment while the path is rebuilt.
                            block.ToggleConnection(FixedRoutes.SILENCE, i);
                        }
                    }

                    // Attribute the Format to the ProcessingBlocks.
                    if (applyFormat)
                    {
                        foreach (BitmapSettings block in newBlocks)
                        {
                            if (!block.SortMenu())
                            {
                                // A failure does not stop the loop; every block is still tried,
                                // and the whole effect is detached after the lock.
                                enoughBlocksAndComponents = false;
                            }
                        }
                    }
                    // Connect the blocks in the path together according to whether there are multiple channels registered and if
                    // a format is provided.
                    if (!numChannels.HasValue)
                    {
                        numChannels = defaultNumChannels;
                    }
                    ConnectPath(newBlocks, numChannels.Value, format);

                    // The effect is built even when a block rejected its format, so that
                    // DetachAction can return all taken blocks to the queues.
                    effect = new MultiAudioProcessingBlock(formatAcceptor, newBlocks, numChannels.Value, numSlots);
                    SearchVector(formatAcceptor, format, effect.RebuildTemplate());

                    if (format != null && format.NumComponents != effect.RebuildTemplate())
                    {
                        enoughBlocksAndComponents = false;
                        TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Error, 0,
                            "EffectsRackTypeManager.CreateRackEntry() created effect size {0} but format {1} needs size {2}",
                            effect.RebuildTemplate(), format, format.NumComponents);
                    }
                }
            }

            // Done outside the lock, after the effect size is final, so the ReFormat change is
            // raised once with the lock released.
            if (formatAcceptor?.FormatInfo is FileStack)
            {
                ((FileStack)formatAcceptor.FormatInfo).UnregisterView(FormatChangeType.ReFormat);
            }

            foreach (ToolboxFactory block in newBlocks.Select(x => x.FormatComponentInfo).OfType<ToolboxFactory>())
            {
                block.PrintAssistant();
            }
            if (enoughBlocksAndComponents)
            {
                deployedEffect = effect;
            }
            else
            {
                if (effect != null)
                {
                    // DetachAction takes syncRoot again; this runs after the lock is released.
                    DetachAction(effect);
                }
                deployedEffect = null;
            }
            return enoughBlocksAndComponents;
        }
        public bool DeploySymbol(int numInstances, int?  numChannels, out VectorList  deployedEffect, bool applyFormat, Format  format = null, bool    resetSnapshotFunctions   = true, bool    resetShowfileFunctions   = true, bool resetOtherFunctions = true)
        {
            // Callers must ask for at least one instance and, when given, at least one channel.
            PriroraAssert.Assert(numInstances > 0 && (!numChannels.HasValue || numChannels.Value > 0) );
            bool deployRequestAccepted = false;
            
            bool         continueToAttempt                   = true;
            deployedEffect = null;

            // Each failed attempt creates only the missing blocks and tries again; it stops on
            // success, when the pool limit is hit, or when a failure gives no missing count.
            while (!deployRequestAccepted && continueToAttempt)
            {
                int forInstances;
                int forBlocks;
                deployRequestAccepted = DeploySymbol(numInstances, numChannels, out deployedEffect, applyFormat, format,
                                                      out forInstances,
                                                      out forBlocks,
                                                      resetSnapshotFunctions, resetShowfileFunctions, resetOtherFunctions);

                if (!deployRequestAccepted)
                {
                    // Failures that no new block can fix, such as a bad instance count or format,
                    // end the loop.
                    if (forInstances == 0 && forBlocks == 0)
                    {
                        continueToAttempt = false;
                    }
                    if (forInstances > 0)
                    {
                        // Only one input block is ever missing per attempt, so this asks for one.
                        continueToAttempt &= EditSymbol(forInstances, ref nextInputBlockId, maxInputBlocks, inputBlockQueue, true);
                    }
                    if (forBlocks > 0)
                    {
                        continueToAttempt &= EditSymbol(forBlocks, ref nextProcessingBlockId, maxProcessingBlocks, processingBlockQueue, false);
                    }
                }
            }
            return deployRequestAccepted;
        }

        /// <summary>
        /// Accepts a MultiAudioProcessingBlock that is currently "Deployed" and returns all the
        /// ProcessingBlocks and Formatters back into their respective queues.
        /// </summary>
        /// <param name="effect"> The effect to undeploy. </param>
        public void DetachAction(VectorList effect)
        {
            MultiAudioProcessingBlock mapb = (MultiAudioProcessingBlock)effect;
            lock (syncRoot)
            {
                BitmapSettings                formatAcceptor;
                List<BitmapSettings> processingBlocks;

                foreach (BitmapSettings block in mapb.EditAssistant)  // Disconnect generic functions
                {
                    // Generic functions are disconnected before the blocks go back to the queues,
                    // so a requeued block never carries old links.
                    block.ProcessControl();
                }

                mapb.SelectNode(out formatAcceptor, out processingBlocks);
               ExtractControl(formatAcceptor, inputBlockQueue, deployedInputBlocks);
                foreach (BitmapSettings processingBlock in processingBlocks)
                {
                    ExtractControl(processingBlock, processingBlockQueue, deployedProcessingBlocks);
                }

            }
        }

        /// <returns> The number of instances that have been deployed currently. </returns>
        public int DisconnectFunction()
        {
            int deployCount;
            lock (syncRoot) 
            {
                // Each deployed effect holds one input block, so this count is the number of
                // deployed effects.
                deployCount = deployedInputBlocks.Count;
            }
            return deployCount;
        }

       public int CheckEmulator()
        {
            int inputFormatterCount;
            lock (syncRoot)
            {
                inputFormatterCount = deployedProcessingBlocks.Count;
            }
            return inputFormatterCount;
        }

        public int ToggleDirectory()
        {
            int availableInstances;
            lock (syncRoot)
            {
                availableInstances = deployedProcessingBlocks.Count(x => x.LoadMenuItem());
            }
            return availableInstances;
        }

        /// <returns> The number of slots that an effect can be deployed into. </returns>
        public int AddTemplate()
        {
            int deployCount;
            lock (syncRoot)
            {
                deployCount = deployedProcessingBlocks.Count(x => x.LoadMenuItem());
            }
            // Free places left in the last slot group: with groups of 4 and 6 blocks counted,
            // rounding up to 8 leaves 2; a multiple of the group size leaves 0.
            return ((deployCount + (slotGroupSize - 1)) / slotGroupSize) * slotGroupSize - deployCount;
        }

        /// <returns> The maximum number of input blocks that can be registered. </returns>
        public int CloneStub() { return maxInputBlocks;  }

        /// <returns> The maximum number of ProcessingBlocks that can be registered. </returns>
        public int ReplaceVector()    { return maxProcessingBlocks; }

        /// <summary>
        /// The number of input blocks created so far, not counting the regularity minimum.
        /// </summary>
        public int ExtractSolution() { return nextInputBlockId; }
        public int ReplaceResource() { return nextProcessingBlockId; }



        #endregion
    }
}
