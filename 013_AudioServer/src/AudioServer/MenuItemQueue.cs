/*
 * Manages one output of a processing path: an optional on switch, mute and level, a feed selector,
 * and optional settings that mute the output when the path's output block reports certain states.
 * Setting changes and block events all lead to DisconnectSolution. It recomputes two derived mute
 * flags and, when either flag changes, reapplies the gain through ClearOutline, recolours the
 * level LED through FormatConnection and gives the mute function one of three QueueType states.
 * The DSP block is allocated in UncheckXmlFile and released in ChangeConnection under the base
 * lock previousSession, which ClearOutline also takes before writing the gain.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AssignerLib.Net;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.Services.RoutingInterfaces;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
    internal class MenuItemQueue : ControlInfo, IHasConfigurableFeed
    {
        private const LedColourType EyeReceiveDocument = LedColourType.Orange;

        private static readonly SeverityTraceSource cancelSessionAndContext = new SeverityTraceSource("OutputProcessingBlock");

        /// <summary>
        /// Default for OutputLevel. ClearOutline passes this value through DBToGain, so it is read
        /// in decibels.
        /// </summary>
        private static readonly RealValueEventArgs AydukteGreenhouse = new RealValueEventArgs(0.0);

        /// <summary>
        /// Short and long labels for the OutputMuteFollow setting. The next three arrays do the
        /// same for fader off, fader on and the NoOutputMuteFromFader selector.
        /// </summary>
        private static readonly string[] wordCollection = new string[2]
        {
          "MFlw",
          "Follow Mute"
        };

        private static readonly string[] invokerAndContext = new string[2]
        {
          "MOff",
          "Fader Off"
        };

        private static readonly string[] partitionAndContext = new string[2]
        {
          "MOn",
          "Fader On"
        };

        private static readonly string[] cancelCurrentCurrentKeywords = new string[2]
        {
          "NoM",
          "None"
        };

        private const int syncObjectPositionAndcurrentKeywords = 0;

        /// <summary>
        /// Feed points exposed by ValidFeedPoints. The constructor takes element 0 as the initial
        /// feed, so the array must not be empty.
        /// </summary>
        private PRIRORA.NetworkTypes.BusFeedPoint[] rootWrapper;

        /// <summary>
        /// Fixed at construction. When true, UncheckXmlFile allocates a fader from the engine's
        /// pool; when false, it builds an AspectDictionary block.
        /// </summary>
        private readonly bool currentSyncObjectAndcurrentKeywords;

        /// <summary>
        /// OutputMuteFollow, OutputMuteOnFaderOff and OutputMuteOnFaderOn settings in that order.
        /// Each is null unless it was requested and the path output block was found.
        /// </summary>
        private DatabaseInvoker variableCollectionAndcurrentKeywords;

        private DatabaseInvoker nextSessionAndcurrentKeywords;

        private DatabaseInvoker syncObjectCountAndcurrentKeywords;

        /// <summary>
        /// OutputOn, OutputMute and OutputLevel functions. Each is null unless its constructor flag
        /// was set, so every reader tests for null.
        /// </summary>
        private PartitionDesigner messageLengthAndcurrentKeywords;

        private QueueType firstIdAndcurrentKeywords;

        private ProcessSite propStoreInstanceAndcurrentKeywords;

        /// <summary>
        /// Feed selector: a RegistryTable when a processing location is given, otherwise a plain
        /// ActionFactory.
        /// </summary>
        private ActionFactory queryID;

        /// <summary>
        /// Derived mutes set by DisconnectSolution: this one from fader state, the next from the
        /// follow setting.
        /// </summary>
        private bool lastContainerAndcurrentKeywords;

        private bool previousGeneratorAndcurrentKeywords;

        /// <summary>
        /// Path output block whose events drive the derived mutes. It is null when no mute option
        /// was requested or when the lookup failed.
        /// </summary>
        private TemplateLoader previousFilter;

        /// <summary>
        /// Last feed applied by UpdateFeedSource. Because it starts at FixedRoutes.SILENCE, the
        /// first call with any other feed applies that feed.
        /// </summary>
        private int idPosition = FixedRoutes.SILENCE;

        public IReadOnlyList<BusFeedPoint> ValidFeedPoints => rootWrapper;

        /// <summary>
        /// True when either derived mute is active. ClearOutline then forces zero gain and
        /// FormatConnection shows red.
        /// </summary>
        private bool OpenClient
        {
            get
            {
                if (!lastContainerAndcurrentKeywords)
                {
                    return previousGeneratorAndcurrentKeywords;
                }
                return true;
            }
        }

        /// <summary>
        /// True when the feed selector reports its feed as relative to the fader. The fader-state
        /// mute is considered only in that case.
        /// </summary>
        private bool AddPath => queryID.ListClient.GetFeedRelativeToFader() == BusFeedRelativeToFader.FeedRelativeTo;

        /// <summary>
        /// Views the base wrapperEnabled block by type. ChangeAssistant is non-null only for a
        /// fader block, and SearchDeployment only for an AspectDictionary.
        /// </summary>
        private PRIRORA.AudioEngineLib.ProcessBlock ExitPackage
        {
            get => wrapperEnabled as PRIRORA.AudioEngineLib.ProcessBlock;
            set => wrapperEnabled = value;
        }

        private FaderProcess ChangeAssistant => wrapperEnabled as FaderProcess;

        private AspectDictionary SearchDeployment => wrapperEnabled as AspectDictionary;

        /// <summary>
        /// Acts only for slave regularities, and only when the feed has changed. idPosition is
        /// updated before ResolveForm is tried, so a failure is logged once and is not retried
        /// until the feed changes again.
        /// </summary>
        void IHasConfigurableFeed.UpdateFeedSource()
        {
            if (AssignerRegularityHelper.IsSlaveRegularity(base.Regularity) && queryID.ProcessAddin != idPosition)
            {
                idPosition = queryID.ProcessAddin;

                if (!ResolveForm(idPosition, 0))
                {
                    cancelSessionAndContext.TraceEvent(TraceEventType.Error, 0, "Failed to set input slot {0} for input {1} from {2} {3}", idPosition, 0, base.Regularity, base.Regular);
                }
            }
        }

        AutoSection IHasConfigurableFeed.AutoSection => HostProcessingBlock.AutoSection;

        FileStorageCategory IHasConfigurableFeed.FileStorageCategory => FileStorageCategory.ProcessingBoard;

        /// <summary>
        /// Builds the optional functions chosen by the flags, then the feed selector seeded with
        /// prevKeywords[0], plus a default feed point function if the centre section supplies one.
        /// The mute options need the path output block; if it is missing, they are skipped and an
        /// error is logged. The constructor ends by applying gain and LED colour for the initial
        /// state, in which both derived mutes are false.
        /// </summary>
        public MenuItemQueue(AssignerRegularity currentKeywords, int firstRegularity, QueueSettings timerMap, AutoSection nodeLength, BusFeedPoint[] prevKeywords, bool namesSet, bool assignableMaster = false, bool parentQuery = false, bool singleNamesSet = false, bool previousOutput = false, bool outputMute = false, bool outputMuteOnFaderOff = false, bool outputMuteOnFaderOn = false, PathProcessingLocation? pathProcessingLocation = default(PathProcessingLocation?))
            : base(currentKeywords, firstRegularity, nodeLength, LedColourType.Orange, ignorePersistentStorage: false, silent: false)
        {
            currentSyncObjectAndcurrentKeywords = namesSet;
            // True when any mute option is requested, which is the only case that needs the path
            // output block.
            bool eu = outputMute || outputMuteOnFaderOff || outputMuteOnFaderOn;
            rootWrapper = prevKeywords;
            if (parentQuery)
            {
                StoreFunction(messageLengthAndcurrentKeywords = new PartitionDesigner("OutputOn", currentKeywords, firstRegularity, 0, BoolValueEventArgs.False, this));
            }
            if (previousOutput)
            {
                StoreFunction(firstIdAndcurrentKeywords = new QueueType("OutputMute", currentKeywords, firstRegularity, 0, BoolValueEventArgs.False, this));
            }
            if (assignableMaster)
            {
                StoreFunction(propStoreInstanceAndcurrentKeywords = new ProcessSite("OutputLevel", currentKeywords, firstRegularity, 0, AydukteGreenhouse, this));
            }
            BusFeedPoint feedPoint = prevKeywords[0];
            queryID = ((!pathProcessingLocation.HasValue) ? new ActionFactory("OutputFeed", currentKeywords, firstRegularity, 0, feedPoint, timerMap, this) : new RegistryTable("OutputFeed", currentKeywords, firstRegularity, 0, feedPoint, timerMap, this, pathProcessingLocation.Value));
            StoreFunction(queryID.ListClient);
            BusDefaultFeedPointFunction busDefaultFeedPointFunction = TempestCentreSection.EarlyAccess.InsertComponent(currentKeywords);
            if (busDefaultFeedPointFunction != null)
            {
                queryID.ListClient.SetDefaultFeedPointFunction(busDefaultFeedPointFunction);
            }
            if (eu)
            {
                previousFilter = timerMap.GetProcessingBlock(Path.ProcessingBlockType.Output) as TemplateLoader;
                if (previousFilter == null)
                {
                    cancelSessionAndContext.TraceEvent(TraceEventType.Error, 0, "Failed to find Path fader block for {0} {1}", currentKeywords, firstRegularity);
                }
                else
                {
                    if (outputMute)
                    {
                        StoreFunction(variableCollectionAndcurrentKeywords = new DatabaseInvoker("OutputMuteFollow", currentKeywords, firstRegularity, 0, wordCollection, this, BoolValueEventArgs.False));
                        variableCollectionAndcurrentKeywords.SettingChanged += CheckPartition;
                        previousFilter.rootManagerAndcurrentKeywords += EnableBookmark;
                    }
                    // When both fader options exist they share one IntercancelSet, and a
                    // DeviceService named NoOutputMuteFromFader is added over the pair.
                    IntercancelSet intercancelSet = null;
                    if (outputMuteOnFaderOff && outputMuteOnFaderOn)
                    {
                        intercancelSet = new IntercancelSet(true);
                    }
                    if (outputMuteOnFaderOff)
                    {
                        StoreFunction(nextSessionAndcurrentKeywords = new DatabaseInvoker("OutputMuteOnFaderOff", currentKeywords, firstRegularity, 0, invokerAndContext, this, BoolValueEventArgs.False, intercancelSet));
                        nextSessionAndcurrentKeywords.SettingChanged += AttachBookmark;
                    }
                    if (outputMuteOnFaderOn)
                    {
                        StoreFunction(syncObjectCountAndcurrentKeywords = new DatabaseInvoker("OutputMuteOnFaderOn", currentKeywords, firstRegularity, 0, partitionAndContext, this, BoolValueEventArgs.False, intercancelSet));
                        syncObjectCountAndcurrentKeywords.SettingChanged += AttachBookmark;
                    }
                    if (nextSessionAndcurrentKeywords != null && syncObjectCountAndcurrentKeywords != null)
                    {
                        StoreAssignerFunction(new DeviceService("NoOutputMuteFromFader", currentKeywords, firstRegularity, 0, cancelCurrentCurrentKeywords, new DatabaseInvoker[2] { nextSessionAndcurrentKeywords, syncObjectCountAndcurrentKeywords }));
                    }
                    // The fader-state mute depends on the block's rootCaption event and on the
                    // feed's relative-to-fader setting, so a change to either triggers a
                    // recompute.
                    if (outputMuteOnFaderOff || outputMuteOnFaderOn)
                    {
                        previousFilter.rootCaptionAndcurrentKeywords += ViewAddin;
                        queryID.ListClient.FeedRelativeToFaderChanged += BuildTextFile;
                    }
                }
            }
            if (singleNamesSet)
            {
                new LatchToMomentarySwitch("OutputOn", currentKeywords, firstRegularity, 0, "MomentaryOutputOn");
            }
            FormatConnection();
            ClearOutline();
        }

        /// <summary>
        /// Allocates the DSP block kind chosen at construction, holding previousSession so that
        /// ClearOutline never sees a half-set block.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            lock (previousSession)
            {
                if (currentSyncObjectAndcurrentKeywords)
                {
                    ExitPackage = DspEngine.AddCommand.Faders.Allocate();
                    return;
                }
                ExitPackage = AspectDictionary.EditActivity(new AspectDictionary.SymbolTable(FindDirectory));
            }
        }

        /// <summary>
        /// Releases whichever kind of block was allocated and clears the reference. ClearOutline
        /// then does nothing until a new block is allocated.
        /// </summary>
        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                if (ChangeAssistant != null)
                {
                    DspEngine.AddCommand.Faders.Free(ChangeAssistant);
                }
                else if (SearchDeployment != null)
                {
                    SearchDeployment.UnregisterToolbar();
                }
                ExitPackage = null;
            }
        }

        /// <summary>
        /// CheckPartition and EnableBookmark recompute on every follow-setting or block change.
        /// AttachBookmark and ViewAddin recompute only while AddPath holds, since the fader mute is
        /// ignored otherwise. BuildTextFile always recomputes, because a change of AddPath itself
        /// can set or clear that mute.
        /// </summary>
        private void CheckPartition(object currentKeywords, EventArgs firstRegularity)
        {
            DisconnectSolution();
        }

        private void AttachBookmark(object currentKeywords, EventArgs firstRegularity)
        {
            if (AddPath)
            {
                DisconnectSolution();
            }
        }

        private void EnableBookmark(object currentKeywords, EventArgs firstRegularity)
        {
            DisconnectSolution();
        }

        private void ViewAddin(object currentKeywords, EventArgs firstRegularity)
        {
            if (AddPath)
            {
                DisconnectSolution();
            }
        }

        private void BuildTextFile(object currentKeywords, EventArgs firstRegularity)
        {
            DisconnectSolution();
        }

        /// <summary>
        /// The follow mute needs the follow setting on and PrintEditor true. The fader mute needs
        /// AddPath, plus either the fader-off setting on while EditAssistant is true or the
        /// fader-on setting on while it is false. With no block, both flags stay false, and nothing
        /// is reapplied unless a flag changes.
        /// </summary>
        private void DisconnectSolution()
        {
            bool flag = false;
            bool flag2 = false;
            if (previousFilter != null)
            {
                flag = variableCollectionAndcurrentKeywords != null && variableCollectionAndcurrentKeywords.CurrentBoolValue.BoolValue && previousFilter.PrintEditor;
                if (AddPath)
                {
                    flag2 = (nextSessionAndcurrentKeywords != null && nextSessionAndcurrentKeywords.CurrentBoolValue.BoolValue && previousFilter.EditAssistant) || (syncObjectCountAndcurrentKeywords != null && syncObjectCountAndcurrentKeywords.CurrentBoolValue.BoolValue && !previousFilter.EditAssistant);
                }
            }
            if (previousGeneratorAndcurrentKeywords != flag || lastContainerAndcurrentKeywords != flag2)
            {
                previousGeneratorAndcurrentKeywords = flag;
                lastContainerAndcurrentKeywords = flag2;
                ClearOutline();
                FormatConnection();
                if (firstIdAndcurrentKeywords != null)
                {
                    // The follow mute takes priority over the fader mute. For example, follow
                    // false and fader true selects previousHandlerAndcurrentKeywords, and both
                    // false selects cancelSetAndcurrentKeywords.
                    firstIdAndcurrentKeywords.UpdateSolution(previousGeneratorAndcurrentKeywords ? QueueType.windowCollectionAndcurrentKeywords : (lastContainerAndcurrentKeywords ? QueueType.previousHandlerAndcurrentKeywords : QueueType.cancelSetAndcurrentKeywords));
                }
            }
        }

        /// <summary>
        /// Shows the level LED red when the explicit mute is on or either derived mute is active,
        /// and orange otherwise. Nothing happens when there is no level function.
        /// </summary>
        private void FormatConnection()
        {
            if (propStoreInstanceAndcurrentKeywords != null)
            {
                bool timedEvent = (firstIdAndcurrentKeywords != null && firstIdAndcurrentKeywords.CurrentBoolValue.BoolValue) || OpenClient;
                ((AssignerFunction)propStoreInstanceAndcurrentKeywords.GenericAssignerFunction).SetBaseColour(timedEvent ? LedColourType.Red : LedColourType.Orange, forceUpdate: true);
            }
        }

        /// <summary>
        /// Reapplies gain and LED colour from the current settings without recomputing the derived
        /// mutes.
        /// </summary>
        public void DisposePlugin()
        {
            ClearOutline();
            FormatConnection();
        }

        /// <summary>
        /// Updates the configurable processing block with the current settings.
        /// Should be called any time the settings change.
        /// </summary>
        public void ClearOutline()
        {
            lock (previousSession)
            {
                if (ExitPackage != null)
                {
                    // Gain is zero if OutputOn exists and is off, if OutputMute is on, or if a
                    // derived mute is active. Otherwise it is the level converted from decibels,
                    // or 1.0 when there is no level function. For example, with OutputOn on, mute
                    // off and no level function, the result is 1.0.
                    double num = (messageLengthAndcurrentKeywords != null && !messageLengthAndcurrentKeywords.CurrentBoolValue.BoolValue) ? 0.0 : ((firstIdAndcurrentKeywords != null && firstIdAndcurrentKeywords.CurrentBoolValue.BoolValue) ? 0.0 : (OpenClient ? 0.0 : ((propStoreInstanceAndcurrentKeywords != null) ? ProcessingBlockUtils.DBToGain(propStoreInstanceAndcurrentKeywords.CurrentRealValue.RealValue) : 1.0)));
                    cancelSessionAndContext.TraceEvent(TraceEventType.Verbose, 0, "Updating \"{0} {1}\" Output DSP with {2}.", base.Regularity, base.Regular, num);
                    // Only a fader block takes the gain. For any other block, a non-unity result
                    // is logged as an error and the block is left unchanged.
                    if (ChangeAssistant != null)
                    {
                        ChangeAssistant.Gain = num;
                    }
                    else if (num != 1.0)
                    {
                        cancelSessionAndContext.TraceEvent(TraceEventType.Error, 0, "Attempt to set non-unity gain but DSP doesn't support adjustable gain.");
                    }
                }
            }
        }

        /// <summary>
        /// Builds a one-line diagnostic from the block number, input slot 0, the feed selector's
        /// description, output slot 0 and the bypass state.
        /// </summary>
        public string ReplaceConnection()
        {
            QuoteStub(out var generatorStack);
            ToggleTextFile(out var query2, 0);
            ChangeNetwork(out var node, 0);
            bool flag = CheckFile(0);
            RegistryTable registryTable = queryID as RegistryTable;
            return string.Format("BlockNum {0}, InSlot {1} ({2}), OutSlot {3}{4}", generatorStack, query2, (registryTable == null) ? string.Format("Simple switch: FeedSlot {0}", queryID.ProcessAddin) : string.Format("Processing switch: {0}", registryTable.ReplaceConnection()), node, flag ? ". (Bypassed)." : string.Empty);
        }
    }
}
