/*
 * Builds one channel's input stage: a block that chooses between main inputs A and B, lets tone
 * and record return take over the DSP input, and computes the two gains written to its DSP line
 * from trim, polarity, balance and mono mode. The nested per-input context owns each input's trim,
 * polarity and pre trim solo functions and tells the owner when they change, and the owner
 * recomputes only when that input is the selected one. Stereo pairing comes from grouping events:
 * a master with exactly two slave blocks gives each slave a leg number and a partner, and partners
 * copy input routes to each other. The DSP line exists only between DisposeMenu and SaveFunction,
 * code that reads it checks for null first, and most of it holds a lock on cancelList.
 */
namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.UtilsLib.Platform;
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Adaptors;

    using PRIRORA.AudioServer.Common;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Enums;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

#pragma warning disable 67

    /// <summary>
    /// The InputProcessingBlock selects between input A and input B and applies trim, polarity, balance and mono mode gains
    /// to the DSP input.  Balance and mono modes only take effect when the block is part of a stereo pair.
    /// </summary>
    internal class InputProcessingBlock : BitmapSettings, TextFileToken, StreamOptions, GroupInfo, TeltanexHelper, FileEditor,
                                          QueueLoader, ClientSite, SymbolCollection
    {
        #region Constants

        /// <summary>
        /// The name of the A or B input select switch
        /// </summary>
        public const string SourceABSelectBaseName = "SourceABSelect";

        /// <summary>
        /// The name of the link A and B inputs switch
        /// </summary>
        public const string LinkABName = "LinkAB";

        /// <summary>
        /// Filter to apply to our LED display colours
        /// </summary>
        private const LedColourType LedColourFilter = LedColourType.Yellow;

        #endregion // Constants

        #region Static Fields and Properties

        /// <summary>
        /// Contains the name "InputBlock" as a trace source.
        /// This is provided for public reference by other modules but with no guarantee that it will be persistent, or that use of this is appropriate.
        /// In general more local trace sources are recommended for block specific error reporting.
        /// </summary>
        public static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("InputBlock");

        /// <summary>
        /// -3 dB
        /// </summary>
        private static readonly double OverUnityGainFactorLess = Math.Pow(10.0, -3.0 / 20.0);

        /// <summary>
        /// All the valid InputProcessingBlock.Inputs
        /// </summary>
        private static readonly Input[] CachedInputs = (Input[])Enum.GetValues(typeof(Input));

        /// <summary>
        /// L and Mono L
        /// </summary>
        private static readonly string[] CachedMonoLText = { "L", "Mono L" };

        /// <summary>
        /// R and Mono R
        /// </summary>
        private static readonly string[] CachedMonoRText = { "R", "Mono R" };

        /// <summary>
        /// L + R and Mono L + R
        /// </summary>
        private static readonly string[] CachedMonoLRText = { "L+R", "Mono L+R" };

        /// <summary>
        /// LR Rev and LR Reverse
        /// </summary>
        private static readonly string[] CachedMonoLRReversed = { "RL", "LR Rev", "LR Reverse" };

        /// <summary>
        /// InpA and Input A
        /// </summary>
        private static readonly string[] CachedInputAText = { "InpA", "Input A" };

        /// <summary>
        /// InpB and Input B
        /// </summary>
        private static readonly string[] CachedInputBText = { "InpB", "Input B" };

        /// <summary>
        /// InAB and Input A/B
        /// </summary>
        private static readonly string[] CachedInputABText = { "InAB", "Input A/B" };

        /// <summary>
        /// I Tn and Input Tone
        /// </summary>
        private static readonly string[] CachedInputToneText = { "I Tn", "Input Tone" };

        /// <summary>
        /// The initial value of the link A and B inputs switch.
        /// </summary>
        public static BoolValueEventArgs LinkABDefault
        {
            // Live family consoles start with A and B linked, and every other family starts
            // unlinked.
            get
            {
                if (!Options.Options.IsLiveFamily)
                {
                    return BoolValueEventArgs.False;
                }

                return BoolValueEventArgs.True;
            }
        }

        /// <summary>Returns all the possible input enum values.</summary>
        public static Input[] AllInputs
        {
            // Cached once from Enum.GetValues, so callers get the same five-element array instance
            // each time, in declaration order: MainA, MainB, RecordReturn, Tone, Cue.
            get { return CachedInputs; }
        }

        /// <summary>
        /// The suffixes of the per-input function names.
        /// </summary>
        public static IEnumerable<string> InputSuffixes
        {
            // These suffixes match the ids built by PluginContext and CreateSelectors, such as
            // "Trim A", and A is always yielded first.
            get
            {
                yield return " A";
                yield return " B";
            }
        }

        #endregion // Static Fields and Properties

        #region Static Methods

        /// <summary>
        /// Returns an index to be used for routing an input to a DSP block's input.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">id is not known</exception>
        public static int GetDspInputNumber(Input input)
        {
            // Fixed DSP input indices shared by routing, solo and route copying: MainA 0, MainB 1,
            // RecordReturn 2, Tone 3, Cue 4. Any other value, such as an integer cast outside the
            // enum, throws.
            switch (input)
            {
                case Input.MainA:
                    return 0;
                case Input.MainB:
                    return 1;
                case Input.RecordReturn:
                    return 2;
                case Input.Tone:
                    return 3;
                case Input.Cue:
                    return 4;
                default:
                    throw new ArgumentOutOfRangeException("input", "InputProcessingBlock.GetDspInputNumber");
            }
        }

        /// <summary>
        /// Maps the A/B selector value to a slot in the id array built by CreateSelectors: A picks
        /// "name A", B picks "name B", and any other value picks the third entry, NoFunctionId, so
        /// nothing is forwarded.
        /// </summary>
        private static int GetSourceSelectorIndex(EnumValueEventArgs<ChannelSource> e)
        {
            switch (e.EnumValue)
            {
                case ChannelSource.A:
                    return 0;
                case ChannelSource.B:
                    return 1;
                default:
                    return 2;
            }
        }

        #endregion // Static Methods

        #region SymbolCollection Implementation

        /// <summary>
        /// Callers can receive null here when Options.HasInputTone is false, because the
        /// constructor then never creates the tone switch.
        /// </summary>
        ActionScope SymbolCollection.SplitMenuItem
        {
            get { return inputToneOnSwitch; }
        }

        #endregion // SymbolCollection Implementation

        #region Instance Fields

        /// <summary>
        /// The A/B source select function
        /// </summary>
        private readonly ConditionCollection sourceSelectSwitch;

        /// <summary>
        /// Block-level pre trim solo switch. The block passes itself as its helper, and the block's
        /// QuoteConfig reports the route of AddPackage's DSP input, so the switch is republished
        /// wherever the effective input may have changed.
        /// </summary>
        private readonly PluginDictionary preTrimSoloSwitch;

        /// <summary>
        /// The input tone switch
        /// </summary>
        private readonly ActionScope inputToneOnSwitch;

        /// <summary>
        /// The stereo mono mode.
        /// </summary>
        private readonly ProjectSettings monoMode;

        /// <summary>
        /// The dynamic trim relating to stereo balance.
        /// </summary>
        private readonly GroupHelper balanceTrim;

        /// <summary>
        /// Input A.
        /// </summary>
        private readonly PluginContext inputA;

        /// <summary>
        /// Input B.
        /// </summary>
        private readonly PluginContext inputB;

        /// <summary>
        /// Decides whether the record return feeds the DSP input.
        /// </summary>
        private readonly ConfigResolver processingBlockDomain;

        /// <summary>
        /// Selected main input; the DisableConnection setter accepts only MainA or MainB. Its
        /// default is MainA, the first enum member, and that default is the value handed to the A/B
        /// selector in the constructor.
        /// </summary>
        private Input activeInput;

        /// <summary>
        /// Written by the link status prepare event and read by the display event that follows it;
        /// display changes are ignored while the prepared output is invalid.
        /// </summary>
        private bool linkStatusValid;

        /// <summary>
        /// Solo bus this block feeds, stored by GroupInfo.FormatPath and read by both
        /// OrderDeployment implementations; it keeps its default value until FormatPath is called.
        /// </summary>
        private SoloBusToFeed soloBusToFeed;

        /// <summary>
        /// The other slave leg of the stereo pair, set on slaves by the master's SlaveGroupsChanged
        /// handler and cleared when the pair breaks. ReduceForm reads the partner's input gains,
        /// and route copying writes into the partner's line.
        /// </summary>
        private InputProcessingBlock stereoPairInput;

        /// <summary>
        /// This block is not aware of direct links to other blocks, so this needs to be set from outside.
        /// </summary>
        private bool isPartOfStereoPair;

        /// <summary>
        /// Position among the master's slave blocks; ReduceForm and the left/right polarity
        /// switches treat 0 as the left leg and 1 as the right. It is null until a master assigns
        /// it and again once no master remains.
        /// </summary>
        private int? slaveLegNumber;

        #endregion // Instance Fields

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public InputProcessingBlock(AssignerRegularity blockID, int blockU, AutoSection blockViewer,
                                    LedColourType baseColour = LedColourType.Blue)
            : base(blockID, blockU, blockViewer, baseColour, false, false)
        {
            // Create the A/B selec function
            StoreFunction(
                          sourceSelectSwitch =
                              new ConditionCollection(
                                                   SourceABSelectBaseName,
                                                   blockID,
                                                   blockU,
                                                   0,
                                                   activeInput,
                                                   this));

            // Create press and hold switches for A and B
            new PressHoldSwitch(new EnumToSwitch<ChannelSource>(sourceSelectSwitch.GenericAssignerFunction.Id,
                    "SourceAIn", CachedInputAText, ChannelSource.A).SwitchAssignerFunction.Id, "PressHold.SourceAIn");
            // Press and hold wrappers over switches that force the selector to A or to B.
            new PressHoldSwitch(new EnumToSwitch<ChannelSource>(sourceSelectSwitch.GenericAssignerFunction.Id,
                    "SourceBIn", CachedInputBText, ChannelSource.B).SwitchAssignerFunction.Id, "PressHold.SourceBIn");

            // Toggle (with release cancelling momentary switch function)
            new EnumToSwitch<ChannelSource>(sourceSelectSwitch.GenericAssignerFunction.Id,
                                        "SourceInToggle",
                                        CachedInputABText,
                                        new List<ChannelSource> { ChannelSource.A, ChannelSource.B });
            // Toggles between A and B. Its id is kept so a press and hold wrapper can be built
            // over it, and its LED flashes yellow only while B is selected.
            FunctionId webLayerID = new EnumToSwitch<ChannelSource>(sourceSelectSwitch.GenericAssignerFunction.Id,
                                        "SourceBInToggle",
                                        CachedInputBText,
                                        new List<ChannelSource> { ChannelSource.A, ChannelSource.B },
                                        new Dictionary<ChannelSource, LedValueEventArgs>
                                            {
                                                {ChannelSource.B,
                                                    LedValueEventArgs.Create(LedStatus.Flash,
                                                                             LedColourType.Yellow, LedColourType.NotSet)
                                                }
                                            }).SwitchAssignerFunction.Id;
            new PressHoldSwitch(webLayerID, "PressHold.SourceBInToggle");

            // Create the link switch
            DirectoryService linkSwitch;
            // Kept in a local only so the link status control below can be assigned to this
            // switch.
            StoreFunction(linkSwitch = new DirectoryService(LinkABName, LinkABDefault, this));

            // Create the pre trim solo switch
            const string PreTrimSoloBaseName = "PreTrimSolo";
            string[] legends = StandardLegends.PreTrimSoloLegends;
            // With solo priority enabled the switch gets a priority level from
            // FormType.OrderResource for this block id; otherwise null is passed.
            NetworkType.SoloPriorityLevel? extraAutoPancerSetting = Options.Options.HasSoloPriority
                                                            ? FormType.OrderResource(blockID)
                                                            : default(NetworkType.SoloPriorityLevel?);
            StoreFunction(
                preTrimSoloSwitch = new PluginDictionary(
                                       PreTrimSoloBaseName,
                                       blockID,
                                       blockU,
                                       0,
                                       this,
                                       legends,
                                       null,
                                       extraAutoPancerSetting), LedColourType.White);

            // These are the functions that this block uses, which don't relate to a particular MainInput
            if (Options.Options.HasInputTone)
            {
                // Created only with input tone support, so inputToneOnSwitch may be null;
                // OverrideToneInputs and UpdateToneInputRoute test for that.
                StoreFunction(inputToneOnSwitch = new ActionScope("InputTone", blockID, blockU, 0, this, CachedInputToneText));
            }

            StoreFunction(monoMode = new ProjectSettings("MonoMode", blockID, blockU, 0, this));
            StoreFunction(balanceTrim = new GroupHelper("Balance", blockID, blockU, 0, this));

            // Create the mono mode switches
            CreateMonoModeSwitches(string.Empty);

            // The two per-input contexts are built after the block-level functions, and each
            // registers its own functions on this block through StoreFunction.
            inputA = new PluginContext("A", Input.MainA, this);
            inputB = new PluginContext("B", Input.MainB, this);
            processingBlockDomain = new ConfigResolver(this);

            // Create the format aware trim selectors
            List<string> closedCaptionText2List = new List<string>();

            // Names of the format-aware trim functions; with the option off the list stays empty
            // and CreateSelectors builds nothing.
            if (Options.Options.HasFormatAwareInputTrim)
            {
                closedCaptionText2List.AddRange(
                    new[]
                        {
                            "FormatAwareTrimEnabled", "FrontLeftRightTrim", "FrontCentreTrim", "RearTrim", "LFETrim",
                            "TopFrontTrim", "TopRearTrim"
                        });
            }

            // Each name gets a forwarding function on the A/B selector; for example "RearTrim"
            // forwards to "RearTrim A" or "RearTrim B".
            CreateSelectors(closedCaptionText2List);

            // Create momentary pre trim solo switch
            new LatchToMomentarySwitch(preTrimSoloSwitch.GenericAssignerFunction.Id, "MomentaryPreTrimSolo");

            // Create per-function aggregates
            CreateAggregateWithInputs("Trim", inputA.TrimDb, inputB.TrimDb);
            // "Trim" and "InputPolarity" forward to the A or B function by the index rule in
            // CreateAggregateWithInputs.
            CreateAggregateWithInputs("InputPolarity", inputA.PolarityInvert, inputB.PolarityInvert);

            // Watches the LinkAB switch: the prepare event records whether its output is valid,
            // and the display event then links or unlinks the A and B functions.
            AutoEventAssignerControl autoControl = new AutoEventAssignerControl("Automatic",
                                                                            AssignerRegularity.PerAutomatic);
            autoControl.PrepareChanged += ast_PrepareChanged;
            autoControl.DisplayChanged += ast_DisplayChanged;
            Assigner.TheAssigner.Assign(autoControl, linkSwitch.GenericAssignerFunction);

            // Recalculates gains, though it returns at once while ActiveLine is null.
            ReduceForm();

            // These subscriptions come after both inputs exist because the handlers use inputA,
            // inputB and the pair state. UpdatePartOfStereoPair then sets the validity of the
            // stereo-only functions from the pair flag, which is still false here.
            nodeInitialized += HandleInputInitialised;
            AddGroupAwareFunction();
            GroupingAwareFunction.MasterGroupsChangedEvent += GroupingAwareFunction_MasterGroupsChanged;
            GroupingAwareFunction.SlaveGroupsChangedEvent += GroupingAwareFunction_SlaveGroupsChanged;
            UpdatePartOfStereoPair();

            if (!AssignerRegularityHelper.IsMasterRegularity(blockID))
            {
                // Only slave InputProcessingBlocks should ever use the inputFormatInfo, so don't bother getting it ready for master InputProcessingBlocks.
                CallWhenFormatComponentInfoReady(SubscribeFormatComponentChanged);
            }
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// The selected main input.
        /// </summary>
        public Input DisableConnection
        {
            get { return activeInput; }
            internal set
            {
                // Only the two main inputs can be selected; tone and record return override the
                // selection through ClearActivity and AddPackage instead.
                PriroraAssert.Assert(value == Input.MainA || value == Input.MainB);
                activeInput = value;

                // tell the inputs to turn themselves on/off
                if (lockInstanceAndreasonCount != null)
                {
                    // Listeners hear of the new selection before the gains are recalculated, and
                    // they are told on every set, even when the value is unchanged.
                    lockInstanceAndreasonCount(value);
                }

                // Gains are recomputed for the newly selected input's trim and polarity. The solo
                // switch is then republished because the effective input may have changed.
                ReduceForm();

                preTrimSoloSwitch.PublishConnection(false);

                // reasonToken listeners are told only when no tone override is active; with tone
                // on, ClearActivity stays Tone and nothing fires.
                switch (ClearActivity)
                {
                    case Input.MainA:
                    case Input.MainB:
                        OnActiveInputTrimAndPolarityChanged();
                        break;
                }

                // namesCache listeners are told only when record return and tone are not
                // overriding, so a change hidden behind an override raises nothing.
                switch (AddPackage)
                {
                    case Input.MainA:
                    case Input.MainB:
                        OnActualInputToDspChanged();
                        break;
                }
            }
        }

        /// <summary>
        /// Raised with the new selected main input each time DisableConnection is set.
        /// </summary>
        public event MenuItemTable lockInstanceAndreasonCount;

        /// <summary>
        /// The input after the tone override: Tone while the input tone switch is on, otherwise the
        /// selected main input.
        /// </summary>
        public Input ClearActivity
        {
            get
            {
                if (OverrideToneInputs)
                {
                    return Input.Tone;
                }
                return DisableConnection;
            }
        }

        /// <summary>
        /// Effective DSP input, in priority order: record return, then tone, then the selected main
        /// input. For example, with record return active and tone on, this yields RecordReturn,
        /// which is index 2.
        /// </summary>
        public Input AddPackage
        {
            get
            {
                if (processingBlockDomain.CleanComponent)
                {
                    return Input.RecordReturn;
                }
                return ClearActivity;
            }
        }

        /// <summary>
        /// DSP index of AddPackage; for example 1 when B is selected and nothing overrides it.
        /// </summary>
        public int DeleteDomain
        {
            get { return GetDspInputNumber(AddPackage); }
        }

        public bool IsPartOfStereoPair
        {
            get { return isPartOfStereoPair; }
            private set { isPartOfStereoPair = value; }
        }

        public int? SlaveLegNumber
        {
            get { return slaveLegNumber; }
            private set { slaveLegNumber = value; }
        }

        /// <summary>
        /// The trim functions of both inputs.
        /// </summary>
        public IEnumerable<RealGenericFunction> TrimFunctions
        {
            // Trim A then trim B, evaluated lazily on each enumeration.
            get { return Inputs.Select(p => p.TrimDb); }
        }

        private IEnumerable<PluginContext> Inputs
        {
            get
            {
                yield return inputA;
                yield return inputB;
            }
        }

        private LineCollection ActiveLine
        {
            // The as cast gives null when messageList holds no LineCollection, and callers treat
            // that the same as having no DSP line.
            get { return messageList as LineCollection; }
            set { messageList = value; }
        }

        /// <summary>
        /// Raised with ClearActivity when the trim and polarity seen downstream may have changed.
        /// </summary>
        public event MethodEditor reasonToken;

        /// <summary>
        /// The delegate is copied to a local so an unsubscribe between the null check and the call
        /// cannot leave a null handler.
        /// </summary>
        private void OnActiveInputTrimAndPolarityChanged()
        {
            MethodEditor routeHandler = reasonToken;
            if (routeHandler != null)
            {
                routeHandler(ClearActivity);
            }
        }

        /// <summary>
        /// Raised without arguments when the effective DSP input may have changed.
        /// </summary>
        public event Action namesCache;

        private void OnActualInputToDspChanged()
        {
            Action dataChangedHandler = namesCache;
            if (dataChangedHandler != null)
            {
                dataChangedHandler();
            }
        }

        #endregion // Properties

        #region ClientSite Implementation

        void ClientSite.PrintPane(int id)
        {
            ExtractBuilder(id);
        }

        /// <summary>
        /// Counts DSP inputs 0 to 2, plus tone at 3 when input tone is supported. Route copying
        /// loops over exactly this many indices, so Cue at index 4 is never copied by those loops.
        /// </summary>
        public override int NumInputs
        {
            get
            {
                if (!Options.Options.HasInputTone)
                {
                    return 3;
                }
                return 4;
            }
        }

        public override int NumOutputs
        {
            get { return 2; }
        }

        #endregion // ClientSite Implementation

        #region Object Overrides

        public override string ToString()
        {
            return string.Format("InputProcessingBlock Regularity {0}, regular {1}", Regularity, Regular);
        }

        #endregion // Object Overrides

        #region Instance Properties

        /// <summary>
        /// Is the 'I Tn' input switched on?
        /// </summary>
        private bool OverrideToneInputs
        {
            // False when no tone switch exists, so without input tone support the selected main
            // input always passes through ClearActivity.
            get { return inputToneOnSwitch != null && inputToneOnSwitch.CurrentBoolValue.BoolValue; }
        }

        #endregion // Instance Properties

        #region Instance Methods

        /// <summary>
        /// Runs once format info is ready; reaching the assert means the info was still null at
        /// that point.
        /// </summary>
        private void SubscribeFormatComponentChanged()
        {
            if (FormatComponentInfo != null)
            {
                FormatComponentInfo.FormatComponentChangedEvent += HandleFormatComponentChanged;
                return;
            }

            PriroraAssert.Assert(false);
        }

        private void HandleFormatComponentChanged()
        {
            if (Options.Options.HasInputTone)
            {
                // Format changes only matter for the tone route, which is chosen from
                // FormatComponent.
                UpdateToneInputRoute();
            }
        }

        private void CreateSelectors(IEnumerable<string> names)
        {
            foreach (string name in names)
            {
                // The forwarder follows the A/B selector and uses GetSourceSelectorIndex to pick
                // among the three ids. The target ids use this block's regularity and regular,
                // with 0 as the last part.
                new FunctionForwardingAssignerFunction<EnumValueEventArgs<ChannelSource>>(name,
                    Regularity, Regular, 0, sourceSelectSwitch.GenericAssignerFunction.Id,
                    AssignerFunctionLocation.Here,
                    GetSourceSelectorIndex,
                    AssignerFunctionLocation.Here,
                    new[]
                        {
                            new FunctionId(name + " A", Regularity, Regular, 0),
                            new FunctionId(name + " B", Regularity, Regular, 0),
                            CommonFunctionIds.NoFunctionId
                        });
            }
        }

        private void CreateMonoModeSwitches(string idSuffix)
        {
            // The constructor passes an empty suffix, so the ids are "MonoModeLeft",
            // "CycleMonoMode" and so on, all driving the "MonoMode" function.
            string monoModeId = "MonoMode" + idSuffix;

            // Each single-mode switch is given its mode and MonoOff as its two values, and its LED
            // is On only for its own mode.
            new EnumToSwitch<StereoChannelMonoMode>(monoModeId, Regularity, Regular, 0, "MonoModeLeft" + idSuffix,
                CachedMonoLText,
                new List<StereoChannelMonoMode> { StereoChannelMonoMode.MonoLeft, StereoChannelMonoMode.MonoOff },
                new Dictionary<StereoChannelMonoMode, LedValueEventArgs>
                    {
                        { StereoChannelMonoMode.MonoLeft, LedValueEventArgs.On }
                    });
            new EnumToSwitch<StereoChannelMonoMode>(monoModeId, Regularity, Regular, 0, "MonoModeRight" + idSuffix,
                CachedMonoRText,
                new List<StereoChannelMonoMode> { StereoChannelMonoMode.MonoRight, StereoChannelMonoMode.MonoOff },
                new Dictionary<StereoChannelMonoMode, LedValueEventArgs>
                    {
                        { StereoChannelMonoMode.MonoRight, LedValueEventArgs.On }
                    });
            new EnumToSwitch<StereoChannelMonoMode>(monoModeId, Regularity, Regular, 0, "MonoModeLeftAndRight" + idSuffix,
                CachedMonoLRText,
                new List<StereoChannelMonoMode> { StereoChannelMonoMode.MonoLeftAndRight, StereoChannelMonoMode.MonoOff },
                new Dictionary<StereoChannelMonoMode, LedValueEventArgs>
                    {
                        { StereoChannelMonoMode.MonoLeftAndRight, LedValueEventArgs.On }
                    });
            new EnumToSwitch<StereoChannelMonoMode>(monoModeId, Regularity, Regular, 0, "MonoModeLeftRightReverse" + idSuffix,
                CachedMonoLRReversed,
                new List<StereoChannelMonoMode> { StereoChannelMonoMode.LeftRightReverse, StereoChannelMonoMode.MonoOff },
                new Dictionary<StereoChannelMonoMode, LedValueEventArgs>
                    {
                        { StereoChannelMonoMode.LeftRightReverse, LedValueEventArgs.On }
                    });
            // The cycle switches are given the listed mode sequences: CycleMonoMode leaves out
            // LeftRightReverse, and CycleAllMonoModes includes it. Both have no legends, and
            // neither has an LED entry for MonoOff.
            new EnumToSwitch<StereoChannelMonoMode>(monoModeId, Regularity, Regular, 0, "CycleMonoMode" + idSuffix,
                null,
                new List<StereoChannelMonoMode>
                    {
                        StereoChannelMonoMode.MonoLeft, StereoChannelMonoMode.MonoRight,
                        StereoChannelMonoMode.MonoLeftAndRight, StereoChannelMonoMode.MonoOff
                    },
                new Dictionary<StereoChannelMonoMode, LedValueEventArgs>
                    {
                        { StereoChannelMonoMode.MonoLeft, LedValueEventArgs.On },
                        { StereoChannelMonoMode.MonoRight, LedValueEventArgs.On },
                        { StereoChannelMonoMode.MonoLeftAndRight, LedValueEventArgs.On }
                    });
            new EnumToSwitch<StereoChannelMonoMode>(monoModeId, Regularity, Regular, 0, "CycleAllMonoModes" + idSuffix,
                null,
                new List<StereoChannelMonoMode>
                    {
                        StereoChannelMonoMode.MonoLeft, StereoChannelMonoMode.MonoRight,
                        StereoChannelMonoMode.MonoLeftAndRight, StereoChannelMonoMode.LeftRightReverse,
                        StereoChannelMonoMode.MonoOff
                    },
                new Dictionary<StereoChannelMonoMode, LedValueEventArgs>
                    {
                        { StereoChannelMonoMode.MonoLeft, LedValueEventArgs.On },
                        { StereoChannelMonoMode.MonoRight, LedValueEventArgs.On },
                        { StereoChannelMonoMode.MonoLeftAndRight, LedValueEventArgs.On },
                        { StereoChannelMonoMode.LeftRightReverse, LedValueEventArgs.On }
                    });
        }

        /// <summary>
        /// Enables the stereo-only functions when this block is part of a stereo pair.
        /// </summary>
        private void UpdatePartOfStereoPair()
        {
            // The inputs update their left/right polarity validity first. Mono mode and balance
            // are then valid only while the block is in a stereo pair.
            inputA.UpdatePartOfStereoPair();
            inputB.UpdatePartOfStereoPair();

            bool enabled = IsPartOfStereoPair;
            monoMode.GenericAssignerFunction.SetValidity(enabled);
            balanceTrim.GenericAssignerFunction.SetValidity(enabled);
        }

        private void ast_PrepareChanged(object sender, PrepareEventArgs e)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, (int)TraceEventId.Default,
                "{0} got link status prepare from {1}: {2}", this, sender, e);
            // Any prepared state other than OutputInvalid counts as valid.
            linkStatusValid = e.OutputValid != OutputValidity.OutputInvalid;
        }

        private void ast_DisplayChanged(object sender, ValueEventArgs e)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, (int)TraceEventId.Default,
                "{0} got link status display from {1}: {2}", this, sender, e);
            // LED On links A's linkable functions with B's; any other LED state unlinks both sets.
            if (linkStatusValid)
            {
                LedValueEventArgs ledValue = (LedValueEventArgs)e;
                if (ledValue.LedStatus == LedStatus.On)
                {
                    ActionLink.LinkWith(inputA.ActionLinkableFunctions, inputB.ActionLinkableFunctions);
                    return;
                }

                ActionLink.Unlink(inputA.ActionLinkableFunctions);
                ActionLink.Unlink(inputB.ActionLinkableFunctions);
            }
        }

        public AssignerFunction CreateAggregateWithInputs(string id, params GenericFunction[] inputs)
        {
            // Each aggregate forwards by the selector's numeric enum value minus one into the ids
            // in argument order, so the ChannelSource numbering decides which input is reached.
            // Callers pass A's function before B's.
            FunctionId[] inputsIds = inputs.Select(p => p.GenericAssignerFunction.Id).ToArray();
            return new FunctionForwardingAssignerFunction<EnumValueEventArgs<ChannelSource>>(id,
                Regularity, Regular, 0, sourceSelectSwitch.GenericAssignerFunction.Id,
                AssignerFunctionLocation.Here,
                e => (int)e.EnumValue - 1,
                AssignerFunctionLocation.Here, inputsIds);
        }

        /// <summary>
        /// Copies the input routes to the stereo pair.
        /// </summary>
        protected override void DisableSolution()
        {
            // After the base work, each input index calls the partner's copy, which reads the
            // partner's routes and writes them into this block's line, since partners point at
            // each other.
            base.DisableSolution();

            var otherBlock = stereoPairInput;
            if (otherBlock != null)
            {
                for (int i = 0; i < NumInputs; i++)
                {
                    otherBlock.CopyInputRouteToStereoPairSecondaryInput(i);
                }
            }
        }

        /// <summary>
        /// Creates the DSP lines.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                // The line is set under the same lock that ReduceForm, route copying and route
                // queries take.
                ActiveLine = LineCollection.PublishActivity(this);
            }
        }

        /// <summary>
        /// Releases the DSP lines.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // The release happens once; a second call finds ActiveLine null and does nothing.
                if (ActiveLine != null)
                {
                    LineCollection.InsertMethod(ActiveLine);
                    ActiveLine = null;
                }
            }
        }

        internal void UpdateCoeffs(Input input)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, (int)TraceEventId.Default,
                "UpdateCoeffs for {0} {1} input.", this, input);
            // Only the selected main input affects the gains, so with A selected, an edit to Trim
            // B does nothing here.
            if (input == DisableConnection)
            {
                UpdatePairGains();
            }
        }

        internal void UpdatePairGains()
        {
            ReduceForm();
            // The partner is recomputed too, because its second gain includes this block's input
            // gain.
            var other = stereoPairInput;
            if (other != null)
            {
                other.ReduceForm();
            }
        }

        /// <summary>
        /// Recalculates the DSP input gains.
        /// </summary>
        public void ReduceForm()
        {
            lock (cancelList)
            {
                // Gains can only be written once DisposeMenu has created the line.
                if (ActiveLine == null)
                {
                    // We are not yet initialized, so don't try to route to our output lines, since we don't have any :)
                    return;
                }

                PluginContext input;
                PluginContext secondInput = null;

                InputProcessingBlock secondIpb = stereoPairInput;

                // Picks this block's selected input and the partner's input with the same letter;
                // the partner's own selection is not consulted.
                switch (DisableConnection)
                {
                    case Input.MainA:
                        input = inputA;
                        if (secondIpb != null)
                        {
                            secondInput = secondIpb.inputA;
                        }
                        break;
                    case Input.MainB:
                        input = inputB;
                        if (secondIpb != null)
                        {
                            secondInput = secondIpb.inputB;
                        }
                        break;
                    default:
                        PriroraAssert.Assert(false, "Active main input is invalid");
                        return;
                }

                GroupHelper currentBalance = balanceTrim;
                ProjectSettings currentMonoMode = monoMode;
                WindowLoader currentDim = null;

                double gain;
                double gain2;

                // Outside a pair the block passes its own input at unity before trim, and nothing
                // from the partner.
                if (!IsPartOfStereoPair)
                {
                    // Mono pair or bus should ignore the balance setting, and always have gains of 1.0
                    gain = 1.0;
                    gain2 = 0.0;
                }
                else
                {
                    // Get the gains for an 'unbalanced' configuration
                    double leftGain;
                    double rightGain;
                    // Balance forms a diagonal matrix: the left gain for the left leg, the right
                    // gain for the right leg, and no crossfeed.
                    GetBalanceGains(currentBalance, out leftGain, out rightGain);

                    // Convert to a balance matrix
                    double aa1 = leftGain;
                    double ab1 = 0.0;
                    double ba1 = 0.0;
                    double bb1 = rightGain;

                    // Get the gains for a dim matrix
                    double da, db, dc, dd;
                    GetDimFunctionGains(currentDim, out da, out db, out dc, out dd);

                    // Catenate the dim and balance matrices
                    double aa2 = da * aa1 + db * ba1;
                    double ab2 = da * ab1 + db * bb1;
                    double ba2 = dc * aa1 + dd * ba1;
                    double bb2 = dc * ab1 + dd * bb1;

                    // Get the gains for a mono matrix
                    double la, lb, ra, rb;
                    // Mono is applied last, so the final matrix is mono × dim × balance. Its first
                    // row feeds the left leg and its second row feeds the right leg.
                    GetMonoFunctionGains(currentMonoMode, out la, out lb, out ra, out rb);

                    // Catenate the mono matrix to make a single (stereo source) matrix
                    double ma1 = la * aa2 + lb * ba2;
                    double mb1 = la * ab2 + lb * bb2;
                    double ma2 = ra * aa2 + rb * ba2;
                    double mb2 = ra * ab2 + rb * bb2;

                    // Leg 0 takes row one, with its own signal on the diagonal. Any other leg,
                    // including a null leg number, takes row two swapped, so gain is again the
                    // own-signal term and gain2 the partner term. Example with MonoLeft and dim
                    // off: leg 0 gets gain = leftGain and gain2 = 0, while leg 1 gets gain = 0 and
                    // gain2 = leftGain, so it carries its left partner's signal.
                    if (SlaveLegNumber == 0)
                    {
                        gain = ma1;
                        gain2 = mb1;
                    }
                    else
                    {
                        gain = mb2;
                        gain2 = ma2;
                    }
                }

                // Trim, polarity and format-aware trim are applied last, and only to the
                // own-signal gain.
                gain *= input.CurrentGain;      // include block's trim if needed

                // The partner's input gain scales gain2 only when a partner exists and the term is
                // nonzero; with no partner, gain2 is written unscaled.
                if (secondInput != null && gain2 != 0)
                {
                    gain2 *= secondInput.CurrentGain;
                }

                // The own-input gain and the partner-input gain go to the line's two gain
                // properties.
                ActiveLine.ResolveStore = gain;
                ActiveLine.ShowAddin = gain2;

                TraceSource.TraceEvent(TraceEventType.Verbose, (int)TraceEventId.Default,
                    "Updated \"{0} {1}\" DSP Input gain with {2} and {3}", Regularity, Regular, gain, gain2);
            }
        }

        private void GetBalanceGains(GroupHelper balance, out double leftBalanceGain, out double rightBalanceGain)
        {
            if (IsPartOfStereoPair)
            {
                // The balance function's current value is converted through StereoBalanceGains;
                // outside a pair both legs stay at unity.
                double balanceValue = balance.CurrentRealValue.RealValue;

                leftBalanceGain = StereoBalanceGains.GetLeftBalanceGain(balanceValue);
                rightBalanceGain = StereoBalanceGains.GetRightBalanceGain(balanceValue);
            }
            else
            {
                leftBalanceGain = 1.0;
                rightBalanceGain = 1.0;
            }
        }

        private void GetMonoFunctionGains(ProjectSettings monoModeFunction,
                                          out double leftLeftGain, out double leftRightGain,
                                          out double rightLeftGain, out double rightRightGain)
        {
            StereoChannelMonoMode currentMonoMode = monoModeFunction.CurrentEnumValue.EnumValue;

            // The identity matrix is used when the block is not in a pair or mono is off. MonoLeft
            // feeds left to both rows, MonoRight feeds right to both, and LeftRightReverse swaps
            // the rows.
            if (!IsPartOfStereoPair || (currentMonoMode == StereoChannelMonoMode.MonoOff))
            {
                leftLeftGain = 1.0;
                leftRightGain = 0.0;
                rightLeftGain = 0.0;
                rightRightGain = 1.0;
            }
            else
            {
                switch (currentMonoMode)
                {
                    case StereoChannelMonoMode.MonoLeft:
                        leftLeftGain = 1.0;
                        leftRightGain = 0.0;
                        rightLeftGain = 1.0;
                        rightRightGain = 0.0;
                        break;

                    case StereoChannelMonoMode.MonoRight:
                        leftLeftGain = 0.0;
                        leftRightGain = 1.0;
                        rightLeftGain = 0.0;
                        rightRightGain = 1.0;
                        break;

                    case StereoChannelMonoMode.MonoLeftAndRight:
                        // Both legs are summed at 10^(−3/20) ≈ 0.708 each, so equal left and right
                        // signals of 1.0 sum to about 1.416 rather than 2.0.
                        leftLeftGain = OverUnityGainFactorLess;
                        leftRightGain = OverUnityGainFactorLess;
                        rightLeftGain = OverUnityGainFactorLess;
                        rightRightGain = OverUnityGainFactorLess;
                        break;

                    case StereoChannelMonoMode.LeftRightReverse:
                        leftLeftGain = 0.0;
                        leftRightGain = 1.0;
                        rightLeftGain = 1.0;
                        rightRightGain = 0.0;
                        break;

                    default:
                        // An unknown mode is logged and yields an all-zero matrix, which silences
                        // both legs.
                        TraceSource.TraceEvent(TraceEventType.Error, (int)TraceEventId.Default,
                            "GetMonoFunctionGains() received unsupported mode {0}.", currentMonoMode);
                        leftLeftGain = 0.0;
                        leftRightGain = 0.0;
                        rightLeftGain = 0.0;
                        rightRightGain = 0.0;
                        break;
                }
            }
        }

        private void GetDimFunctionGains(BoolGenericFunction forceDimSwitch,
                                         out double leftLeftGain, out double leftRightGain,
                                         out double rightLeftGain, out double rightRightGain)
        {
            // A null switch counts as dim off.
            bool isDim = forceDimSwitch == null ? false : forceDimSwitch.CurrentBoolValue.BoolValue;

            if (!IsPartOfStereoPair || !isDim)
            {
                leftLeftGain = 1.0;
                leftRightGain = 0.0;
                rightLeftGain = 0.0;
                rightRightGain = 1.0;
            }
            else
            {
                // Dim mixes both legs at −3 dB: row one takes the sum of left and right, and row
                // two takes their difference.
                leftLeftGain = OverUnityGainFactorLess;
                leftRightGain = OverUnityGainFactorLess;
                rightLeftGain = OverUnityGainFactorLess;
                rightRightGain = -OverUnityGainFactorLess;
            }
        }

        /// <summary>
        /// Republishes the pre trim solo switch and reports the DSP input.
        /// </summary>
        public void BatchBuildVector()
        {
            // Republishes the block-level solo and tells namesCache listeners, without checking
            // whether a DSP line exists.
            preTrimSoloSwitch.PublishConnection(false);

            OnActualInputToDspChanged();
        }

        /// <summary>
        /// Republishes the pre trim solo switches of the initialised input and copies its route to the stereo pair.
        /// </summary>
        public void HandleInputInitialised(ProcessingBlock block, int input)
        {
            // input is the DSP index that finished initialising. The block-level solo is
            // republished when that index is the effective input, and A's or B's own solo when it
            // is index 0 or 1.
            if (input == GetDspInputNumber(AddPackage))
            {
                preTrimSoloSwitch.PublishConnection(false);
            }

            if (input == GetDspInputNumber(Input.MainA))
            {
                inputA.PreTrimSolo.PublishConnection(false);
            }
            else if (input == GetDspInputNumber(Input.MainB))
            {
                inputB.PreTrimSolo.PublishConnection(false);
            }

            // The newly available route is mirrored into the partner's line when the block is in a
            // pair.
            CopyInputRouteToStereoPairSecondaryInput(input);
        }

        private void CopyInputRouteToStereoPairSecondaryInput(int input)
        {
            InputProcessingBlock other = stereoPairInput;
            if (other != null)
            {
                int route;
                // ExitComponent yields this block's route for the DSP index. On success it is
                // written into the same index of the partner's line while holding the partner's
                // lock, and on failure an error is traced.
                if (ExitComponent(out route, input))
                {
                    lock (other.cancelList)
                    {
                        if (other.ActiveLine != null)
                        {
                            other.ActiveLine.TestAssembly(input, route);
                        }
                    }
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Error, (int)TraceEventId.Default,
                        "CopyInputRouteToStereoPairSecondaryInput for {0} {1} failed to GetInputRoute for input {2}",
                        Regularity, Regular, input);
                }
            }
        }

        #endregion // Instance Methods

        #region Grouping Methods

        /// <summary>
        /// Called when master groups are changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupingAwareFunction_MasterGroupsChanged(object sender, EventArgs e)
        {
            // Only the fully ungrouped case is handled: once no master remains, the pair flag, leg
            // number and partner are cleared and the stereo-only functions become invalid.
            if (GroupingAwareFunction.GetMasterBlocks().Count == 0)
            {
                IsPartOfStereoPair = false;
                UpdatePartOfStereoPair();
                SlaveLegNumber = null;
                stereoPairInput = null;
            }
        }

        /// <summary>
        /// Called when slave groups are changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupingAwareFunction_SlaveGroupsChanged(object sender, EventArgs e)
        {
            InputProcessingBlock[] slaveGroupTargets =
                GroupingAwareFunction.GetSlaveBlocks().OfType<InputProcessingBlock>().ToArray();

            // A pair needs exactly two slave InputProcessingBlocks. OfType drops other slave
            // types, and one or three slaves leave every slave unpaired.
            IsPartOfStereoPair = (slaveGroupTargets.Length == 2);
            UpdatePartOfStereoPair();

            // pos counts slaves in the order GetSlaveBlocks returns them, so the first becomes leg
            // 0 and the second becomes leg 1.
            int pos = 0;
            foreach (InputProcessingBlock sgt in slaveGroupTargets)
            {
                sgt.IsPartOfStereoPair = IsPartOfStereoPair;
                sgt.SlaveLegNumber = pos;
                if (IsPartOfStereoPair)
                {
                    // Each slave gets the other as its partner, then copies its routes for each
                    // DSP index below this block's NumInputs into the partner's line.
                    sgt.stereoPairInput = slaveGroupTargets[pos == 0 ? 1 : 0];

                    for (int i = 0; i < NumInputs; i++)
                    {
                        sgt.CopyInputRouteToStereoPairSecondaryInput(i);
                    }
                }
                else
                {
                    // Leg numbers are still assigned in this branch even though no pair exists.
                    sgt.stereoPairInput = null;
                }

                pos++;
            }
        }

        /// <summary>
        /// Changes its tone input to DSP routing setting depending on the I Tn control.
        /// </summary>
        private void UpdateToneInputRoute()
        {
            // With no tone switch the tone input is routed to silence; otherwise the switch
            // chooses a source for the current FormatComponent.
            int lsInput = inputToneOnSwitch?.RemoveLine(FormatComponent) ?? FixedRoutes.SILENCE;

            // That source is routed to DSP index 3.
            ToggleConnection(lsInput, GetDspInputNumber(Input.Tone));
        }

        #endregion // Grouping Methods

        #region SymbolCollection Methods

        /// <summary>
        /// Updates the tone input route.
        /// </summary>
        void SymbolCollection.DeleteReference()
        {
            // Skipped until a DSP line exists. After the tone route changes, the block solo is
            // republished only when tone is the input that ClearActivity reports.
            if (ActiveLine != null)
            {
                UpdateToneInputRoute();

                if (OverrideToneInputs)
                {
                    preTrimSoloSwitch.PublishConnection(false);
                }
            }
        }

        /// <summary>
        /// Republishes the switch and the active inputs.
        /// </summary>
        void SymbolCollection.ResolveSelection()
        {
            if (ActiveLine != null)
            {
                // Republishes the solo and fires both change events, even when the effective input
                // has not changed.
                preTrimSoloSwitch.PublishConnection(false);

                OnActiveInputTrimAndPolarityChanged();

                OnActualInputToDspChanged();
            }
        }

        #endregion // SymbolCollection Methods

        #region Interface Implementations

        void GroupInfo.FormatPath(SoloBusToFeed feed)
        {
            // The bus is stored before the switches are refreshed, so any OrderDeployment call
            // they make sees the new bus.
            soloBusToFeed = feed;

            preTrimSoloSwitch.NavigateActivator();

            foreach (PluginContext pci in Inputs)
            {
                pci.PreTrimSolo.NavigateActivator();
            }

            // The record return decision object is refreshed after the block-level and per-input
            // solo switches.
            processingBlockDomain.AllocateBuilder();
        }

        bool TeltanexHelper.OrderDeployment(AssignerRegularity regularity, int regular)
        {
            // Answers from the stored bus; the per-input contexts answer from the same owner
            // field.
            return SoloFeedHelpers.FeedsSoloBus(soloBusToFeed, regularity, regular);
        }

        int? TeltanexHelper.QuoteConfig()
        {
            int? inputChannelForThisBlock = null;
            lock (cancelList)
            {
                if (ActiveLine != null)
                {
                    // The route of the effective DSP input, so the block-level solo follows the
                    // tone and record return overrides; null while no line exists.
                    inputChannelForThisBlock = ActiveLine.GetInputRoute(GetDspInputNumber(AddPackage));
                }
            }

            return inputChannelForThisBlock;
        }

        void TeltanexHelper.AllocateBuilder()
        {
            preTrimSoloSwitch.NavigateActivator();
        }

        IPannerGains TeltanexHelper.NavigateMemory()
        {
            return null;        // Routing panner gains are not supported
        }

        SoloBusToFeed QueueLoader.LoadTeltanex
        {
            get { return soloBusToFeed; }
        }

        int? QueueLoader.DisposeReference()
        {
            int? inputChannelForThisBlock = null;
            lock (cancelList)
            {
                if (ActiveLine != null)
                {
                    // Unlike QuoteConfig, this always reports record return's index 2, whichever
                    // input is active.
                    inputChannelForThisBlock = ActiveLine.GetInputRoute(GetDspInputNumber(Input.RecordReturn));
                }
            }

            return inputChannelForThisBlock;
        }

        FormatComponent TeltanexHelper.CleanEditor
        {
            get { return FormatComponent; }
        }

        ProcessingBlock StreamOptions.EnableDockingPane
        {
            get { return HostProcessingBlock; }
        }

        #endregion // Interface Implementations

        #region PluginContext Classes

        /// <summary>
        /// Per-input context for A or B. It owns that input's trim, polarity, optional left/right
        /// polarity, pre trim solo and format-aware trim, registers them on the owner, and answers
        /// solo routing for its own DSP index.
        /// </summary>
        private class PluginContext : TextFileToken, StreamOptions, IHasActionLinkableFunctions,
                                      TeltanexHelper
        {
            #region Constants

            /// <summary>
            /// Each entry gets the id appended, so for "A" the legends become "SolA", "Pre Trim
            /// Solo A" and "Pre Trim Solo Input A".
            /// </summary>
            private static readonly string[] CachedActiveText = { "Sol", "Pre Trim Solo ", "Pre Trim Solo Input " };

            private static readonly string[] CachedMonoLeftText = { "ØL" };

            private static readonly string[] CachedMonoRightText = { "ØR" };

            #endregion // Constants

            #region Static Fields and Properties

            /// <summary>
            /// Static, so each id's legend array is built once and shared by every block's context
            /// with that id.
            /// </summary>
            private static readonly Dictionary<string, string[]> CachedActiveNames =
                new Dictionary<string, string[]>();

            #endregion // Static Fields and Properties

            #region Instance Fields

            /// <summary>
            /// The main input this context stands for; it fixes the DSP index used for solo and the
            /// argument passed to UpdateCoeffs.
            /// </summary>
            private readonly Input input;

            private readonly InputProcessingBlock ownerProcessingBlock;

            /// <summary>
            /// The functions that LinkAB links: trim, polarity, the left/right polarity pair when
            /// present and any format-aware trims, with absent ones filtered out. Solo is not among
            /// them.
            /// </summary>
            private readonly GenericFunction[] secondaryGenericAssignerFunctions;

            private readonly IconInfo trimDb;

            private readonly IconCollection polarityInvert;

            private readonly ViewLayout leftPolarityInvert;

            private readonly ViewLayout rightPolarityInvert;

            private readonly PluginDictionary preTrimSoloSwitch;

            private readonly BuilderScope formatAwareTrim;

            #endregion // Instance Fields

            #region Constructor

            public PluginContext(string id, Input input, InputProcessingBlock ownerProcessingBlock)
            {
                string idSuffix = " " + id;
                this.input = input;
                this.ownerProcessingBlock = ownerProcessingBlock;
                AssignerRegularity regularity = ownerProcessingBlock.Regularity;
                int regular = ownerProcessingBlock.Regular;

                string[] activeText;
                if (!CachedActiveNames.TryGetValue(id, out activeText))
                {
                    activeText =
                        CachedActiveText.Select(text => text + id).ToArray();
                    CachedActiveNames.Add(id, activeText);
                }

                // Create per-input functions (if any)
                ownerProcessingBlock.StoreFunction(trimDb = new IconInfo("Trim" + idSuffix, regularity, regular, 0, new RealValueEventArgs(0), this, -60, 60, 0.2));
                ownerProcessingBlock.StoreFunction(
                    polarityInvert =
                    new IconCollection("InputPolarity" + idSuffix, regularity, regular, 0, this));

                // Left/right polarity switches exist only on broadcast family consoles, so both
                // fields may be null elsewhere.
                if (Options.Options.IsBroadcastFamily)
                {
                    ownerProcessingBlock.StoreFunction(
                        leftPolarityInvert = new ViewLayout("LeftInputPolarity" + idSuffix, regularity, regular, 0, CachedMonoLeftText, this));
                    ownerProcessingBlock.StoreFunction(
                        rightPolarityInvert =
                        new ViewLayout("RightInputPolarity" + idSuffix, regularity, regular, 0, CachedMonoRightText, this));
                }

                NetworkType.SoloPriorityLevel? extraAutoPannerSetting = Options.Options.HasSoloPriority
                                                            ? FormType.OrderResource(regularity)
                                                            : default(NetworkType.SoloPriorityLevel?);
                // The solo legends come from the cached array for this id.
                ownerProcessingBlock.StoreFunction(preTrimSoloSwitch = new PluginDictionary("PreTrimSolo" + idSuffix, regularity, regular, 0, this, activeText, null, extraAutoPannerSetting), LedColourType.White);

                new LatchToMomentarySwitch(preTrimSoloSwitch.GenericAssignerFunction.Id, "MomentaryPreTrimSolo" + idSuffix);

                // Format-aware trim adds its gain factor to CurrentGain and its functions to the
                // linkable set.
                if (Options.Options.HasFormatAwareInputTrim)
                {
                    formatAwareTrim = new BuilderScope(idSuffix, ownerProcessingBlock, this);
                }

                // Aggregate the newly created generic functions
                secondaryGenericAssignerFunctions =
                    new GenericFunction[] { trimDb, polarityInvert, leftPolarityInvert, rightPolarityInvert }
                        .Concat(
                            formatAwareTrim == null
                                ? Enumerable.Empty<GenericFunction>()
                                : formatAwareTrim.InsertEmulator).Where(p => p != null).ToArray();
            }

            #endregion // Constructor

            #region Properties

            /// <summary>
            /// The pre trim solo switch
            /// </summary>
            public PluginDictionary PreTrimSolo
            {
                get { return preTrimSoloSwitch; }
            }

            public IconInfo TrimDb
            {
                get { return trimDb; }
            }

            public IconCollection PolarityInvert
            {
                get { return polarityInvert; }
            }

            #region IHasActionLinkableFunctions Members

            /// <summary>
            /// These are the functions that ActionLink links and unlinks when the LinkAB display
            /// changes.
            /// </summary>
            public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions
            {
                get { return GenericFunctionHelpers.GenericAssignerFunctions(secondaryGenericAssignerFunctions); }
            }

            #endregion

            public ProcessingBlock EnableDockingPane
            {
                get { return ownerProcessingBlock; }
            }

            /// <summary>
            /// Called from the owner's UpdatePartOfStereoPair whenever pairing changes.
            /// </summary>
            public void UpdatePartOfStereoPair()
            {
                // The mono lock functions should only be available when this block is part of a stereo pair
                bool enabled = ownerProcessingBlock.IsPartOfStereoPair;
                if (leftPolarityInvert != null)
                {
                    leftPolarityInvert.GenericAssignerFunction.SetValidity(enabled);
                }

                if (rightPolarityInvert != null)
                {
                    rightPolarityInvert.GenericAssignerFunction.SetValidity(enabled);
                }
            }

            /// <summary>
            /// The input's gain from trim, polarity and format aware trim.
            /// </summary>
            public double CurrentGain
            {
                get
                {
                    // The gain is built by multiplication: trim converted from dB, a sign flip for
                    // polarity, leg-specific flips and the format-aware factor. For example, on
                    // leg 0 with polarity and left polarity both on, the two flips cancel and the
                    // trim gain stays positive.
                    double gain = ProcessingBlockUtils.DBToGain(TrimDb.CurrentRealValue.RealValue);
                    if (PolarityInvert.CurrentBoolValue.BoolValue)
                    {
                        gain *= -1;
                    }

                    // Left polarity flips only leg 0 and right polarity flips only leg 1, so in a
                    // pair each switch reaches one side; outside a pair both are ignored.
                    if (ownerProcessingBlock.IsPartOfStereoPair)
                    {
                        if ((leftPolarityInvert != null) && leftPolarityInvert.CurrentBoolValue.BoolValue &&
                            ownerProcessingBlock.SlaveLegNumber == 0)
                        {
                            gain *= -1;
                        }

                        if ((rightPolarityInvert != null) && rightPolarityInvert.CurrentBoolValue.BoolValue &&
                            ownerProcessingBlock.SlaveLegNumber == 1)
                        {
                            gain *= -1;
                        }
                    }

                    if (formatAwareTrim != null)
                    {
                        gain *= formatAwareTrim.FormatStream();
                    }

                    return gain;
                }
            }

            /// <summary>
            /// Updates the owner's gains for this input.
            /// </summary>
            public void ReduceForm()
            {
                // A change reaches the gains only when this input is the owner's selected one,
                // through UpdateCoeffs.
                ownerProcessingBlock.UpdateCoeffs(input);
            }

            #endregion // Properties

            bool TeltanexHelper.OrderDeployment(AssignerRegularity regularity, int regular)
            {
                return SoloFeedHelpers.FeedsSoloBus(ownerProcessingBlock.soloBusToFeed, regularity, regular);
            }

            /// <summary>
            /// Reports the route at this context's own DSP index, 0 for A and 1 for B, under the
            /// owner's lock, or null while the owner has no line.
            /// </summary>
            int? TeltanexHelper.QuoteConfig()
            {
                int? inputChannelForThisBlock = null;
                lock (ownerProcessingBlock.cancelList)
                {
                    if (ownerProcessingBlock.ActiveLine != null)
                    {
                        inputChannelForThisBlock =
                            ownerProcessingBlock.ActiveLine.GetInputRoute(GetDspInputNumber(input));
                    }
                }

                return inputChannelForThisBlock;
            }

            FormatComponent TeltanexHelper.CleanEditor
            {
                get { return ownerProcessingBlock.FormatComponent; }
            }

            void TeltanexHelper.AllocateBuilder()
            {
                preTrimSoloSwitch.NavigateActivator();
            }

            IPannerGains TeltanexHelper.NavigateMemory()
            {
                return null;        // Routing panner gains are not supported
            }
        }

        #endregion // PluginContext Classes

        #region Nested type: TraceEventId

        /// <summary>
        /// Event ids for TraceSource; the code here uses only Default.
        /// </summary>
        public enum TraceEventId
        {
            Default,

            Secondary
        }

        #endregion

        #region Nested type: Input

        /// <summary>
        /// GetDspInputNumber maps each member to its index explicitly rather than using the enum's
        /// numeric value.
        /// </summary>
        public enum Input
        {
            MainA,

            MainB,

            RecordReturn,

            Tone,

            Cue
        }

        #endregion

        #region Nested type: ActiveMainInputChangedHandler

        /// <summary>
        /// Handler type for lockInstanceAndreasonCount, which is given the selected main input.
        /// </summary>
        public delegate void MenuItemTable(Input activeMainInput);

        #endregion

        #region Nested type: InputChangedHandler

        /// <summary>
        /// Handler type for reasonToken, which is given ClearActivity, so the value may be Tone.
        /// </summary>
        public delegate void MethodEditor(Input activeInput);

        #endregion
    }
}
