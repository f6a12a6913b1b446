/*
 * Holds the meter source currently selected for one group of meters and tells subscribers when it
 * changes. ActivatorCollection selectors share this store's ChangeVector set, and a selector that
 * switches on calls IncreasePlugin with its source. A lock guards that source, and the nodeLength
 * event fires afterwards so linked meters can re-read it through JoinCommand. Static members
 * choose a per-family selector provider and map a regularity and selected source to an overload
 * display mode.
 */
#region Using Directives

using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;
using PRIRORA.UtilsLib;
using System;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using MeterableProcessingBlock = PRIRORA.AudioServer.Common.ProcessingBlockLib.MeterableProcessingBlock;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Each instance is one store, such as the channel store or the aux store.
    /// </summary>
    internal class ResourceFactory
    {
        #region Private Fields

        /// <summary>
        /// Meter source selector store provider for the current product family.
        /// </summary>
        private static readonly PartitionStack selectorStore;

        /// <summary>
        /// Guarded by syncLock. It is written only by IncreasePlugin and read only through
        /// JoinCommand.
        /// </summary>
        private TextFileCollection selectedSource;
        /// <summary>
        /// Built with false and handed to every selector of this store as its base value set.
        /// </summary>
        private readonly IntercancelSet intercancelSet;
        private readonly object syncLock = new object();

        #endregion

        /// <summary>
        /// Runs once for the type and fixes the provider for the process.
        /// </summary>
        static ResourceFactory()
        {
            if (PRIRORA.Options.Options.IsLiveFamily)
            {
                // EditorInfo's constructor itself creates ResourceFactory instances while this
                // static constructor is still running. That works because the instance constructor
                // never reads selectorStore, which stays null until this assignment completes.
                selectorStore = new EditorInfo();
            }
            else if (PRIRORA.Options.Options.IsBroadcastFamily)
            {
                selectorStore = new DiskOptions();
            }
            else
            {
                // If neither family flag is set, a plain PartitionStack is used and the assertion
                // below reports the unsupported case.
                selectorStore = new PartitionStack();
                PRIRORA.UtilsLib.PriroraAssert.Assert(false);
            }
        }
        /// <summary>
        /// Initialises the meter source selector store.
        /// </summary>
        public ResourceFactory()
        {
            intercancelSet = new IntercancelSet(false);
            // Every store starts with the currentKeywords source. A default selector created
            // afterwards may replace it.
            selectedSource = new TextFileCollection(TextFileCollection.EmulatorSerializer.currentKeywords);
        }

        #region Public Properties

        /// <summary>
        /// Gets the TextFileCollection of meter source functions
        /// </summary>
        public TextFileCollection JoinCommand
        {
            // Reads under the same lock IncreasePlugin writes under, so a reader gets either the
            // old or the new reference.
            get
            {
                // Implement thread locking.
                lock (syncLock)
                {
                    return selectedSource;
                }
            }
        }

        /// <summary>
        /// Gets the Selector store function.
        /// </summary>
        public IntercancelSet ChangeVector => intercancelSet;

        #endregion

        #region Public Static Methods 

        /// <summary>
        /// Returns a MeterOverloadDisplayMode based on the meter source type.
        /// </summary>
        /// <param name="meterSourceType"></param>
        /// <param name="selectedMeterSource"></param>
        /// <returns>MeterOverloadDisplayMode</returns>
        public static MeterOverloadDisplayMode DeleteStub(AssignerRegularity meterSourceType,
            TextFileCollection.EmulatorSerializer selectedMeterSource)
        {
            MeterOverloadDisplayMode displayMode;

            // Check which product family is currently being built
            if (PRIRORA.Options.Options.IsLiveFamily)
            {
                // For the live family, overloads show only when the selected source is
                // currentKeywords and the regularity is one of the listed ones. For example,
                // DirectPathOutput with firstUserData gives NoOverloads, and DirectBooleanOutput
                // with currentKeywords gives DacsOverloads.
                switch (meterSourceType)
                {
                    case AssignerRegularity.DirectUserDataOutput:
                    case AssignerRegularity.ImmediateUserDataOutput:
                    case AssignerRegularity.DirectPathOutput:
                    case AssignerRegularity.ImmediateOutputPath:
                        displayMode = (selectedMeterSource == TextFileCollection.EmulatorSerializer.currentKeywords) ?
                            MeterOverloadDisplayMode.DacsOverloads :
                            MeterOverloadDisplayMode.NoOverloads;
                        break;

                    // These cover the bus EventArg and MeterableProcessingBlock outputs plus the
                    // solo and matrix regularities. They follow the same rule as the channel group
                    // above.
                    case AssignerRegularity.DirectEventArgOutput:
                    case AssignerRegularity.ImmediateEventArgOutput:
                    case AssignerRegularity.DirectMeterableProcessingBlockOutput:
                    case AssignerRegularity.ImmediateMeterableProcessingBlockOutput:
                    case AssignerRegularity.ImmediateBooleanOutput:
                    case AssignerRegularity.DirectBooleanOutput:
                    case AssignerRegularity.ImmediateOutputCategory:
                    case AssignerRegularity.DirectOutputCategory:
                        displayMode = selectedMeterSource == TextFileCollection.EmulatorSerializer.currentKeywords ?
                            MeterOverloadDisplayMode.DacsOverloads :
                            MeterOverloadDisplayMode.NoOverloads;
                        break;

                    // Aux, talkback and the other bus regularities never show overloads.
                    default:
                        displayMode = MeterOverloadDisplayMode.NoOverloads;
                        break;
                }
            }
            else if (PRIRORA.Options.Options.IsBroadcastFamily)
            {
                // For the broadcast family, overloads always show, whatever the regularity or
                // source.
                displayMode = MeterOverloadDisplayMode.DacsOverloads;
            }
            else
            {
                // Falls back to showing overloads, then asserts to flag that this product family
                // has no case.
                displayMode = MeterOverloadDisplayMode.DacsOverloads;
                PRIRORA.UtilsLib.PriroraAssert.Assert(false, "MeterSourceSelector.GetMeterOverloadDisplayMode(): Add case for current product family");
            }

            return displayMode;
        }

        /// <summary>
        /// Gives out the provider picked by the static constructor. For the live family that is the
        /// EditorInfo with its six stores.
        /// </summary>
        public static PartitionStack ClosePartition()
        {
            return selectorStore;
        }

        #endregion

        #region Events and Delegates

        /// <summary>
        /// Update link of target meter according to new selector store function.
        /// </summary>
        public event Action nodeLength;
        /// <summary>
        /// Called by the generic function when the selector store function is changed.
        /// </summary>
        /// <param name="source">The newly selected meter source.</param>
        public void IncreasePlugin(TextFileCollection source)
        {
            // Implement thread locking.
            lock (syncLock)
            {
                // Only the reference swap happens under the lock.
                selectedSource = source;
            }

            // Subscribers are called after the lock is released. A handler can therefore read
            // JoinCommand without blocking on this store's lock.
            if (nodeLength != null)
            {
                nodeLength();
            }
        }

        #endregion
    }
}
