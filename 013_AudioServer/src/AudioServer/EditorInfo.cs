/*
 * Builds the meter source selection setup for the live family. It creates six ResourceFactory
 * stores: channel, aux, bus, solo, talkback and matrix. For each store it creates one
 * ActivatorCollection selector per meter source choice: Input, Post Proc, Pre Fader and Post Trim,
 * with talkback having no Input choice. Each selector receives its store, so switching it on sets
 * that store's selected source. The selector marked true pushes its source into the store during
 * construction. AddAspect later maps a meter's assigner regularity to one of these stores, and
 * ResourceFactory's static constructor creates this class when the live family is active.
 */
#region Using Directives

using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.AudioServer.AudioEngineLib.AudioEngine;
using PRIRORA.UtilsLib;

#endregion

namespace AudioServer
{
    /// <summary>
    ///  Class that helps to create meter source selector functions required for
    ///  meters on live-family consoles.
    /// </summary>
    internal class EditorInfo : PartitionStack
    {
        #region Private Fields

        /// <summary>
        /// Each store field is assigned before the selectors that use it are created, because every
        /// ActivatorCollection reads store.ChangeVector in its base constructor call.
        /// </summary>
        private readonly ResourceFactory channelStore;
        private readonly ResourceFactory auxStore;
        private readonly ResourceFactory busStore;
        private readonly ResourceFactory talkbackStore;
        private readonly ResourceFactory matrixStore;
        private readonly ResourceFactory soloStore;

        #endregion

        /// <summary>
        ///  Creates the meter source selector stores and their selector functions.
        /// </summary>
        public EditorInfo()
        {
            // A new store already selects the currentKeywords source. The default selector created
            // below for this store replaces that choice.
            channelStore = new ResourceFactory();

            // The selector is not kept in a field here. It stays tied to channelStore through the
            // store reference and ChangeVector set passed into it.
            new ActivatorCollection(
                "ChanMeterSourceInput",
                inputLegends,
                channelStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.queryHeader),
                false);

            new ActivatorCollection(
                "ChanMeterSourcePostProc",
                postProcLegends,
                channelStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.currentKeywords),
                false);

            // Every Pre Fader selector in this constructor uses firstUserData with the InputBlock
            // type. Only the Post Trim block type differs from store to store.
            new ActivatorCollection(
                "ChanMeterSourcePreFader",
                preFaderLegends,
                channelStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.firstUserData, Path.ProcessingBlockType.InputBlock),
                false);

            // Passing true makes this the default selector for channel meters. Its constructor
            // calls IncreasePlugin straight away, so channelStore starts on Post Trim with MonAtt
            // instead of the store's initial currentKeywords source.
            new ActivatorCollection(
                "ChanMeterSourcePostTrim",
                postTrimLegends,
                channelStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.timerMap, Path.ProcessingBlockType.MonAtt),
                true);

            auxStore = new ResourceFactory();

            new ActivatorCollection(
                "AuxMeterSourceInput",
                inputLegends,
                auxStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.queryHeader),
                false);

            // The default for aux meters is Post Proc. The currentKeywords source it sets matches
            // what the store started with, but IncreasePlugin still raises the store's nodeLength
            // event.
            new ActivatorCollection(
                "AuxMeterSourcePostProc",
                postProcLegends,
                auxStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.currentKeywords),
                true);

            new ActivatorCollection(
                "AuxMeterSourcePreFader",
                preFaderLegends,
                auxStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.firstUserData, Path.ProcessingBlockType.InputBlock),
                false);

            // For aux and bus, Post Trim points at FaderBlock. Channel uses MonAtt, solo and
            // matrix use PreFader, and talkback uses Tlk.
            new ActivatorCollection(
                "AuxMeterSourcePostTrim",
                postTrimLegends,
                auxStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.timerMap, Path.ProcessingBlockType.FaderBlock),
                false);

            busStore = new ResourceFactory();

            new ActivatorCollection(
                "BusMeterSourceInput",
                inputLegends,
                busStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.queryHeader),
                false);

            // Bus, solo, talkback and matrix all default to Post Proc; channel is the only store
            // that defaults to Post Trim.
            new ActivatorCollection(
                "BusMeterSourcePostProc",
                postProcLegends,
                busStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.currentKeywords),
                true);

            new ActivatorCollection(
                "BusMeterSourcePreFader",
                preFaderLegends,
                busStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.firstUserData, Path.ProcessingBlockType.InputBlock),
                false);

            new ActivatorCollection(
                "BusMeterSourcePostTrim",
                postTrimLegends,
                busStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.timerMap, Path.ProcessingBlockType.FaderBlock),
                false);

            soloStore = new ResourceFactory();

            new ActivatorCollection(
                "SoloChanMeterSourceInput",
                inputLegends,
                soloStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.queryHeader),
                false);

            new ActivatorCollection(
                "SoloChanMeterSourcePostProc",
                postProcLegends,
                soloStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.currentKeywords),
                true);

            new ActivatorCollection(
                "SoloChanMeterSourcePreFader",
                preFaderLegends,
                soloStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.firstUserData, Path.ProcessingBlockType.InputBlock),
                false);

            new ActivatorCollection(
                "SoloChanMeterSourcePostTrim",
                postTrimLegends,
                soloStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.timerMap, Path.ProcessingBlockType.PreFader),
                false);

            // Talkback gets only three selectors, so no Input choice exists for talkback meters.
            talkbackStore = new ResourceFactory();

            new ActivatorCollection(
                "TalkbackMeterSourcePostProc",
                postProcLegends,
                talkbackStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.currentKeywords),
                true);

            new ActivatorCollection(
                "TalkbackMeterSourcePreFader",
                preFaderLegends,
                talkbackStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.firstUserData, Path.ProcessingBlockType.InputBlock),
                false);

            new ActivatorCollection(
                "TalkbackMeterSourcePostTrim",
                postTrimLegends,
                talkbackStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.timerMap, Path.ProcessingBlockType.Tlk),
                false);

            matrixStore = new ResourceFactory();

            new ActivatorCollection(
                "MatrixMeterSourceInput",
                inputLegends,
                matrixStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.queryHeader),
                false);

            new ActivatorCollection(
                "MatrixMeterSourcePostProc",
                postProcLegends,
                matrixStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.currentKeywords),
                true);

            new ActivatorCollection(
                "MatrixMeterSourcePreFader",
                preFaderLegends,
                matrixStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.firstUserData, Path.ProcessingBlockType.InputBlock),
                false);

            new ActivatorCollection(
                "MatrixMeterSourcePostTrim",
                postTrimLegends,
                matrixStore,
                new TextFileCollection(TextFileCollection.EmulatorSerializer.timerMap, Path.ProcessingBlockType.PreFader),
                false);
        }

        /// <summary>
        ///  Gets a ResourceFactory object based on meter type.
        /// </summary>
        /// <param name="meterType">
        ///  Meter type like talkback, channel etc.,
        /// </param>
        /// <returns>
        ///  The meter source selector store.
        /// </returns>
        public override ResourceFactory AddAspect(AssignerRegularity meterType)
        {
            // Chooses the store a meter should follow from its regularity. Each listed regularity
            // maps to exactly one store.
            ResourceFactory container; // store such as channel, bus etc.,

            switch (meterType)
            {
                // These four regularities go to the channel store. The same four form
                // ResourceFactory.DeleteStub's first live-family case.
                case AssignerRegularity.DirectUserDataOutput:
                case AssignerRegularity.ImmediateUserDataOutput:
                case AssignerRegularity.DirectPathOutput:
                case AssignerRegularity.ImmediateOutputPath:
                    container = channelStore;
                    break;

                // These go to the aux store. DeleteStub has no case for them, so aux meters get
                // NoOverloads.
                case AssignerRegularity.ImmediateBlockMeter:
                case AssignerRegularity.DirectRepeatingEventArgOutput:
                case AssignerRegularity.ImmediateRepeatingEventArgOutput:
                case AssignerRegularity.DirectBlockMeter:
                    container = auxStore;
                    break;

                // The largest group goes to the bus store. Only the EventArg and
                // MeterableProcessingBlock output regularities in this group can show overloads in
                // DeleteStub.
                case AssignerRegularity.ImmediatePathOutput:
                case AssignerRegularity.ImmediateMeterableProcessingBlockOutput:
                case AssignerRegularity.DirectMeterableProcessingBlockOutput:
                case AssignerRegularity.DirectPathMeter:
                case AssignerRegularity.ImmediateEventArgOutput:
                case AssignerRegularity.DirectEventArgOutput:
                case AssignerRegularity.DirectRepeatingUserDataOutput:
                case AssignerRegularity.DirectRepeatingPathOutput:
                case AssignerRegularity.DirectRepeatingMeterableProcessingBlockOutput:
                case AssignerRegularity.ImmediateRepeatingUserDataOutput:
                case AssignerRegularity.ImmediateRepeatingPathOutput:
                case AssignerRegularity.ImmediateRepeatingMeterableProcessingBlockOutput:
                    container = busStore;
                    break;

                // Boolean output regularities go to the solo store.
                case AssignerRegularity.ImmediateBooleanOutput:
                case AssignerRegularity.DirectBooleanOutput:
                    container = soloStore;
                    break;

                // These go to the talkback store. Like aux, they fall into DeleteStub's
                // NoOverloads default.
                case AssignerRegularity.DirectOutputPath:
                case AssignerRegularity.ImmediateOutputEventArg:
                    container = talkbackStore;
                    break;

                // OutputCategory regularities go to the matrix store.
                case AssignerRegularity.ImmediateOutputCategory:
                case AssignerRegularity.DirectOutputCategory:
                    container = matrixStore;
                    break;

                // An unlisted regularity is logged as an error and does not throw.
                default:
                    MemorySettings.queryHeader.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "LiveMeterSourceSelectorStore.GetMeterSourceSelector() doesn't support regularity {0}",
                        meterType);
                    // Falls back to previousCategory, which is defined outside this class. The
                    // returned store may then not belong to any of the six built here.
                    container = previousCategory;
                    break;
            }

            return container;
        }

        #region Constants and Configuration

        /// <summary>
        /// The same legend arrays are shared by the selectors of every store. One legend pair can
        /// therefore appear in several stores, and selectors are told apart by their ids.
        /// </summary>
        private static readonly string[] inputLegends = new[]
        {
            "In",
            "Input"
        };

        private static readonly string[] postProcLegends = new[]
        {
            "Post",
            "Post All"
        };

        private static readonly string[] preFaderLegends = new[]
        {
            "Pre",
            "Pre Fader"
        };

        private static readonly string[] postTrimLegends = new[]
        {
            "Trim",
            "Post Trim"
        };

        #endregion
    }
}
