/*
 * Output processing block that applies one gain to a signal path, gated by optional on, mute,
 * level and fader-driven mute functions. The constructor builds only the functions its flags
 * request, always creates an output-feed selector from the first valid feed point, and subscribes
 * to the path fader's events when any fader option is set. Every event handler funnels into
 * UpdateMuteFromFader, which recomputes two fader-derived mute flags and, when either changes,
 * calls ReduceForm and UpdateLevelColour. ReduceForm picks the gain under the cancelList lock and
 * writes it to the DSP object that DisposeMenu allocates and SaveFunction releases.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;

namespace AudioServer
{
    class DeploymentSite : BitmapSettings, IHasConfigurableFeed
    {
        /// <summary>
        /// Flags: reasonInstance adds a level, keywords an on switch, parentData a mute switch,
        /// firstId a momentary latch, wrapperCache mute-follow, handlerAvailable mute-on-fader-off
        /// and wrapperLength mute-on-fader-on; colorEnabled selects a dedicated fader DSP object,
        /// and a non-null optionsCache selects the processing feed switch.
        /// </summary>
        public DeploymentSite
        (
            AssignerRegularity nameToken,
            int reasonCount,
            BuilderInvoker syncObjectLength,
            AutoSection activeKeywords,
            BusFeedPoint[] activeNames,
            bool colorEnabled,
            bool reasonInstance = false,
            bool keywords       = false,
            bool firstId        = false,
            bool parentData     = false,
            bool wrapperCache   = false,
            bool handlerAvailable = false,
            bool wrapperLength  = false,
            PathProcessingLocation? optionsCache = null
        )
            : base
            (
                nameToken,
                reasonCount,
                activeKeywords,
                /* colourType */ LedColourType.NotSet,
                false,
                false
            )
        {
            // Starting at silence means the first slave UpdateFeedSource reconnects unless the
            // feed's slot is also silence.
            currentFeedSlot = FixedRoutes.SILENCE;
            useDedicatedFader = colorEnabled;

            // True when any of the three fader-related options is requested; only then is the
            // fader block looked up.
            bool hasFaderOptions = wrapperCache | handlerAvailable | wrapperLength;

            validFeedPoints = activeNames;

            if (keywords)
            {
                // Each optional function is assigned to its field inside the StoreFunction call,
                // so the field stays null when its flag is off; ReduceForm, UpdateLevelColour and
                // UpdateMuteFromFader all test these fields for null.
                StoreFunction(outputOn = new ClientEditor("OutputOn", nameToken, reasonCount, 0, BoolValueEventArgs.False, this));
            }

            if (parentData)
            {
                StoreFunction(outputMute = new TemplateTable("OutputMute", nameToken, reasonCount, 0, BoolValueEventArgs.False, this));
            }
            
            if (reasonInstance)
                StoreFunction(outputLevel = new DialogStack("OutputLevel", nameToken, reasonCount, 0, defaultLevel, this));

            // Read unconditionally, so an empty activeNames array throws IndexOutOfRangeException
            // here.
            var firstFeedPoint = activeNames[0];

            // XmlFileAttribute must derive from DeploymentScope to fit this field; PrintView later
            // tells the two apart by type.
            outputFeed = optionsCache.HasValue
                ? new XmlFileAttribute("OutputFeed", nameToken, reasonCount, 0, firstFeedPoint, syncObjectLength, this, optionsCache.Value)
                : new DeploymentScope("OutputFeed", nameToken, reasonCount, 0, firstFeedPoint, syncObjectLength, this);

            StoreFunction(outputFeed.PublishVector);

            // The centre section's default feed-point function is attached only when one exists
            // for this regularity.
            var defaultFeedFunction = TempestCentreSection.EarlyAccess.ExtractControl(nameToken);
            if (defaultFeedFunction != null) outputFeed.PublishVector.SetDefaultFeedPointFunction(defaultFeedFunction);


            if (hasFaderOptions)
            {
                // The as-cast gives null both when no fader block exists and when it is another
                // type; either case is logged and every fader-driven option is skipped, leaving
                // pathFader null.
                pathFader = syncObjectLength.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock) as DirectoryInvoker;

                if (pathFader == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to find Path fader block for {0} {1}", nameToken, reasonCount);
                }
                else
                {
                    if (wrapperCache)
                    {
                        StoreFunction(muteFollow = new ActivityQueue ("OutputMuteFollow", nameToken, reasonCount, 0, muteFollowLegends, this, BoolValueEventArgs.False));
                        muteFollow.SettingChanged += OnMuteFollowSettingChanged;

                        // Fader mute changes re-run UpdateMuteFromFader so the follow mute tracks
                        // the fader.
                        pathFader.queryHeaderAndreasonCount += OnFaderMuteStateChanged;
                    }

                    // The same IntercancelSet instance is shared by both mute-on-fader functions
                    // only when both are requested; otherwise each receives null.
                    var di = handlerAvailable && wrapperLength ? new IntercancelSet(true) : null;
                    
                    if (handlerAvailable)
                    {
                        StoreFunction(muteOnFaderOff = new ActivityQueue ("OutputMuteOnFaderOff", nameToken, reasonCount, 0, muteOnFaderOffLegends, this, BoolValueEventArgs.False, di));
                        muteOnFaderOff.SettingChanged += OnMuteOnFaderSettingChanged;
                    }

                    if (wrapperLength)
                    {
                        StoreFunction(muteOnFaderOn = new ActivityQueue ("OutputMuteOnFaderOn", nameToken, reasonCount, 0, muteOnFaderOnLegends, this, BoolValueEventArgs.False, di));
                        muteOnFaderOn.SettingChanged += OnMuteOnFaderSettingChanged;
                    }
    
                    if (muteOnFaderOff != null && muteOnFaderOn != null)
                    {
                        // When both exist, a combined assigner with the "None" legend is stored
                        // over the pair.
                        StoreAssignerFunction(new ViewContext ("NoOutputMuteFromFader", nameToken, reasonCount, 0, noMuteFromFaderLegends, new[] { muteOnFaderOff, muteOnFaderOn }));
                    }

                    // Fader on/off and feed-position changes matter only to the on/off-based
                    // mutes, so these events are subscribed only when one of them is requested.
                    if (handlerAvailable | wrapperLength)
                    {
                        pathFader.namesLengthAndreasonCount += OnFaderOnOffChanged ;
                        outputFeed.PublishVector.FeedRelativeToFaderChanged += OnFeedRelativeToFaderChanged ;
                    }

                }
            }

            if (firstId)
            {
                // Built for the OutputOn function; this class keeps no reference to the instance.
                new LatchToMomentarySwitch (
                        /* name */ "OutputOn",
                        /* regularity */ nameToken,
                        /* regular */ reasonCount,
                        /* vectorIndex */ 0,
                        "MomentaryOutputOn",
                        true,
                        null );
            }

            // Sets the initial colour and gain once all functions exist; ReduceForm writes gain
            // only if a DSP object is already present.
            UpdateLevelColour();
            ReduceForm();
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("OutputProcessingBlock");
        /// <summary>
        /// A level of 0.0 dB, which ReduceForm converts to unity gain.
        /// </summary>
        private static readonly RealValueEventArgs defaultLevel = new RealValueEventArgs(0.0);
        private static readonly string[] muteFollowLegends = new[] {"MFlw", "Follow Mute"};
        private static readonly string[] muteOnFaderOffLegends = new[] {"MOff", "Fader Off"};
        private static readonly string[] muteOnFaderOnLegends = new[] {"MOn", "Fader On"};
        private static readonly string[] noMuteFromFaderLegends = new[] {"NoM", "None"};
        
        private readonly BusFeedPoint[] validFeedPoints;

        public IReadOnlyList<BusFeedPoint> ValidFeedPoints => validFeedPoints;

        private readonly bool useDedicatedFader;

        private readonly ClientEditor outputOn;
        private readonly TemplateTable outputMute;
        private readonly DialogStack outputLevel;
        private readonly DeploymentScope outputFeed;
        private readonly ActivityQueue muteFollow;
        private readonly ActivityQueue muteOnFaderOff;
        private readonly ActivityQueue muteOnFaderOn;
        private bool mutedFromFaderState;
        private bool mutedByFollow;
        private readonly DirectoryInvoker pathFader;
        /// <summary>
        /// Last slot applied through ToggleConnection, compared with the feed's slot to skip
        /// redundant reconnections.
        /// </summary>
        private int currentFeedSlot;
        private const int outputFeedLocation = 0;
        private const LedColourType standardColour = LedColourType.NotSet;

        bool IsMutedByFader => mutedFromFaderState || mutedByFollow;
        /// <summary>
        /// The fader on/off mutes apply only while the feed is taken after the fader.
        /// </summary>
        bool IsAfterFader => outputFeed.PublishVector.GetFeedRelativeToFader() == BusFeedRelativeToFader.AfterFader;
        
        /// <summary>
        /// The DSP object lives in the inherited messageList; FaderBlock and NonFaderBlock are
        /// typed views of it, each null when the stored object is of another type.
        /// </summary>
        private ProcessBlock DspBlock
        {
            get { return messageList as ProcessBlock; }
            set { messageList = value; }
        }

        private FaderProcess FaderBlock => messageList as FaderProcess;
        private MenuItemEditor NonFaderBlock => messageList as MenuItemEditor;

        /// <summary>
        /// Only slave regularities reconnect, and only when the slot changed. currentFeedSlot is
        /// updated before the attempt, so a failed connection is logged once and not retried until
        /// the slot changes again.
        /// </summary>
        void IHasConfigurableFeed.UpdateFeedSource()
        {
            if (Regularity.IsSlaveRegularity() && outputFeed.RebuildStream != currentFeedSlot)
            {
                currentFeedSlot = outputFeed.RebuildStream;

                if (!ToggleConnection(currentFeedSlot, 0))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to set input slot {0} for input {1} from {2} {3}", currentFeedSlot, 0, Regularity, Regular);
                }
            }
        }

        AutoSection IHasConfigurableFeed.AutoSection => HostProcessingBlock.AutoSection;

        FileStorageCategory IHasConfigurableFeed.FileStorageCategory => FileStorageCategory.Output;

        /// <summary>
        /// Under cancelList, takes a fader from the engine pool when useDedicatedFader is set,
        /// otherwise a MenuItemEditor built from ExtractBuilder.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                if (useDedicatedFader)
                {
                    DspBlock = DspEngine.AddCommand.Faders.Allocate();
                }
                else
                {
                    DspBlock = MenuItemEditor.ClearComponent(new MenuItemEditor.IconEventArgs(ExtractBuilder));
                }
            }
        }

        /// <summary>
        /// Releases whichever kind was allocated, then clears the reference so ReduceForm stops
        /// writing gain.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (FaderBlock != null)
                {
                    DspEngine.AddCommand.Faders.Free(FaderBlock);
                }
                else if (NonFaderBlock != null)
                {
                    NonFaderBlock.NavigateServer();
                }

                DspBlock = null;
            }
        }

        #region Event Handlers
        /// <summary>
        /// Invoked when the mute follow setting changes
        /// </summary>
        private void OnMuteFollowSettingChanged(object sender, EventArgs e)
        {
            UpdateMuteFromFader();
        }

        /// <summary>
        /// On/off mute settings change the result only for after-fader feeds.
        /// </summary>
        private void OnMuteOnFaderSettingChanged(object sender, EventArgs e)
        {
            if (IsAfterFader)
            {
                UpdateMuteFromFader();
            }
        }

        private void OnFaderMuteStateChanged(object sender, EventArgs e)
        {
            UpdateMuteFromFader();           
        }

        private void OnFaderOnOffChanged(object sender, EventArgs e)
        {
            if (IsAfterFader)
            {
                UpdateMuteFromFader();
            }
        }

        /// <summary>
        /// Not gated on IsAfterFader, because moving the feed before the fader must also clear an
        /// active on/off mute.
        /// </summary>
        private void OnFeedRelativeToFaderChanged(object sender, EventArgs e)
        {
            UpdateMuteFromFader();
        }

        /// <summary>
        /// Follow mute needs the follow setting and the fader's SelectPartition both true. Example:
        /// with the feed after the fader, mute-on-fader-off set and DeployBitmap true,
        /// muteOnFaderMute becomes true; the same settings with a before-fader feed leave it false.
        /// With no fader block both flags stay false.
        /// </summary>
        private void UpdateMuteFromFader()
        {
            var muteFollowFader = false;
            
            var muteOnFaderMute = false;

            if (pathFader != null)
            {
                muteFollowFader = muteFollow != null &&
                                  muteFollow.CurrentBoolValue.BoolValue &&
                                  pathFader.SelectPartition;

                if (IsAfterFader)
                {
                    muteOnFaderMute = (muteOnFaderOff != null && muteOnFaderOff.CurrentBoolValue.BoolValue &&
                                       pathFader.DeployBitmap) ||
                                      (muteOnFaderOn != null && muteOnFaderOn.CurrentBoolValue.BoolValue &&
                                       !pathFader.DeployBitmap);
                }
            }


            // Gain, colour and the mute indicator are refreshed only when either flag actually
            // changes.
            if (mutedByFollow != muteFollowFader || mutedFromFaderState != muteOnFaderMute)
            {
                mutedByFollow = muteFollowFader;
                mutedFromFaderState = muteOnFaderMute;
                ReduceForm();
                UpdateLevelColour();

                // Follow mute takes priority when both flags hold; with neither, the third state
                // is reported.
                if (outputMute != null) outputMute.ReplaceActivity(mutedByFollow ? TemplateTable.queryHandleAndreasonCount : mutedFromFaderState ? TemplateTable.filterAvailableAndreasonCount : TemplateTable.currentOutputAndreasonCount);
            }
        }
        #endregion

        private void UpdateLevelColour()
        {
            if (outputLevel != null)
            {
                // && binds tighter than ||, so this reads as (mute switch on) or (muted by fader).
                var muteActive = outputMute != null && outputMute.CurrentBoolValue.BoolValue || IsMutedByFader;
                outputLevel.GenericAssignerFunction.SetBaseColour(muteActive ? LedColourType.Red :  LedColourType.NotSet , true);
            }
        }

        /// <summary>
        /// Re-applies gain, then colour, from the current function values.
        /// </summary>
        public void JoinEmulator()
        {
            ReduceForm();
            UpdateLevelColour();
        }

        /// <summary>
        /// Checks in order: output off, mute switch on and fader mute each give 0.0; otherwise the
        /// level in dB is converted to linear gain, so the 0 dB default gives 1.0; with no level
        /// function the gain is unity. Only a fader object takes the gain; a non-fader object
        /// accepts unity only and logs an error for any other value, including 0.0 from a mute.
        /// </summary>
        public void ReduceForm()
        {
            lock (cancelList)
            {
                if (DspBlock != null)
                {
                    double desiredGain;

                    if (outputOn != null && outputOn.CurrentBoolValue.BoolValue == false)
                    {
                        desiredGain = 0.0;
                    }
                    else if (outputMute != null && outputMute.CurrentBoolValue.BoolValue)
                    {
                        desiredGain = 0.0;
                    }
                    else if (IsMutedByFader)
                    {
                        desiredGain = 0.0;
                    }
                    else if (outputLevel != null)
                    {
                        desiredGain = ProcessingBlockUtils.DBToGain(outputLevel.CurrentRealValue.RealValue);
                    }
                    else
                    {
                        desiredGain = 1.0;
                    }

                    trace.TraceEvent(TraceEventType.Verbose, 0, "Updating \"{0} {1}\" Output DSP with {2}.", Regularity, Regular, desiredGain);

                    if (FaderBlock != null)
                    {
                        FaderBlock.Gain = desiredGain;
                    }
                    else if (desiredGain != 1.0)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Attempt to set non-unity gain but DSP doesn't support adjustable gain." );
                    }
                }
            }
        }

        /// <summary>
        /// Builds a one-line diagnostic of block number, input slot with feed description, output
        /// slot and a bypass note; the processing-switch variant supplies its own description.
        /// </summary>
        public string PrintView()
        {
            int num;
            InsertDeployment(out num);
            int insertSlot;
            ExitComponent(out insertSlot, 0);
            int outSlot;
            EditContext(out outSlot, 0);
            var isBypassed = JoinForm(0);

            var feedString = outputFeed as XmlFileAttribute;

            return $"BlockNum {num}, InSlot {insertSlot} ({(feedString == null ? $"Simple switch: FeedSlot {outputFeed.RebuildStream}" : $"Processing switch: {feedString.PrintView()}")}), OutSlot {outSlot}{(isBypassed ? ". (Bypassed)." : String.Empty)}";
        }
    }
}
