/*
 * Builds and runs a routing block that splits one input into feeds for each configured bus type
 * and bus index. The constructor reads one settings object per destination bus type and creates
 * that type's shared controls (in-switch, optional pan, gain and fixed feed point). It also
 * creates one LineTree section for every bus index of that type and files the sections under type
 * and index. Later calls find a section by type and index and forward to it, or fan out to all
 * sections of a type. Fader-block events, context changes and DSP enable/disable use the same
 * lookup to reach the sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.PathLib.Path;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;

using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// The bus mixer routing block splits one input into a feed on a per bustype (Mix, LCRS, LRS, M etc) basis.
    /// The feed is sent to busses that have the same bustype and the same feed index as that busstypes feed point.
    /// </summary>
    class GroupSet : ProcessingBlock, LineCollection, ViewOptions, XmlFileSettings, AddinFactory
    {
        /// <summary>
        /// Shared by every instance for error and information traces; it is created at Warning
        /// level.
        /// </summary>
        public static readonly SeverityTraceSource lockCache =
            new SeverityTraceSource("BusRoutingBlock", SourceLevels.Warning);

        /// <summary>
        /// The order of steps matters: databaseLayout is stored first because EditorHelper reads it
        /// back through HideContext during the loop. preFadeMuteBusTypes must be built before the
        /// fader-block events are subscribed, since the subscription is only made when that list is
        /// non-empty.
        /// </summary>
        public GroupSet(
            AssignerRegularity regularity,
            int regular,
            DatabaseLayout layout,
            AutoSection autoSection,
            IEnumerable<SelectionFactory> busTypeSettings,
            IReadOnlyDictionary<AssignerRegularity, BusFeedPoint[]> busTypeFeedPoints,
            ProcessingBlockType blockType)
            : base(regularity, regular, autoSection, LedColourType.Black, false, false)
        {
            #region Constructor Parameter Checks

            // Layout and both settings collections are dereferenced below without further checks.
            PriroraAssert.Assert(layout != null);
            PriroraAssert.Assert(busTypeSettings != null);
            PriroraAssert.Assert(busTypeFeedPoints != null);

            #endregion

            databaseLayout = layout;
            processingBlockType = blockType;

            // Only a master regularity takes its tree scope straight from the layout. A slave
            // regularity gets it later in OnContextChanged, and for a slave the field stays null
            // until then.
            if (regularity.IsMasterRegularity())
            {
                treeNodeScope = layout as TreeNodeScope;
            }

            // The main pan section is only present when the layout holds a RoutingPan block of
            // type PanProcessingBlock. It is checked again at the end of the constructor before
            // send pans are copied.
            if (layout.GetProcessingBlock(ProcessingBlockType.RoutingPan) is PanProcessingBlock panBlock)
            {
                mainPanSection = panBlock.PanSection;
            }

            // ResolveContext is true only for a slave regularity. In every other case
            // processingBlockIndex keeps its initial -1, which is what FreeOptions then returns.
            if (ResolveContext())
            {
                processingBlockIndex = Singleton<DatabaseInfo>.Instance.ChangeControl(blockType);
            }

            // Set if any bus type asked for per-bus independent panning. Used after the loop to
            // decide whether send pans are copied from the main pan.
            var foundAnyPans = false;

            // One pass per destination bus type. A bus type that appears twice would throw on the
            // second Dictionary.Add into busTypeSections or the other per-type maps.
            foreach (SelectionFactory settings in busTypeSettings)
            {
                AssignerRegularity destRegular = settings.DestMasterRegularity;

                bool perBusIndependentPanning = settings.PerBusIndependentPanning;
                bool perBusTypeIndependentPanning = settings.PerBusTypeIndependentPanning;
                bool perBusVariableGain = settings.PerBusVariableGain;
                bool perBusTypeVariableGain = settings.PerBusTypeVariableGain;
                bool perBusConfigurableFeedPoint = settings.PerBusConfigurableFeedPoint;
                // A bus type has either a configurable feed point on each bus section or one fixed
                // feed point shared by the whole type, never both.
                bool perBusFixedFeedPoint = !perBusConfigurableFeedPoint;
                bool subtractiveMode = settings.SubtractiveMode;
                PathProcessingLocation? pathProcessingLocation = settings.FeedPathProcessingLocation;

                // Explicit initial state wins; otherwise it follows subtractive mode. For example,
                // InitialInState null with SubtractiveMode true gives true, and InitialInState
                // false with SubtractiveMode true gives false.
                bool initialState = settings.InitialInState ?? subtractiveMode;

                bool initialGain0dB = settings.InitialGain0dB;

                // Gain can be set per bus or per bus type, but not both at once. A processing
                // location is only allowed with a fixed feed point, because only EditorHelper
                // consumes it.
                PriroraAssert.Assert(!(perBusVariableGain && perBusTypeVariableGain));
                PriroraAssert.Assert(!perBusConfigurableFeedPoint || !pathProcessingLocation.HasValue);

                // A per-setting section overrides the block's own AutoSection.
                AutoSection section = (settings.AutoSection ?? AutoSection);

                // Bus types with no entry use defaultFeedPoints. Element 0 becomes the initial
                // feed point, so every supplied array must have at least one element or the
                // indexing throws.
                BusFeedPoint[] feedsAvailable = busTypeFeedPoints.TryGetValueOrDefault(destRegular, defaultFeedPoints);
                BusFeedPoint per0dbFeed = feedsAvailable[0];

                LedColourType colour = GetDefaultColour(destRegular);

                // Filled below with one section per bus index and stored in busTypeSections at the
                // end of this pass.
                var subBlocksForBus = new Dictionary<int, LineTree>();

                // Store the inregular assigner function

                // If the bus normally has is off by default (like a mute group), then a RouteInRegulars
                // regular switch is required in order for the contents to eventually route to
                // the appropriate bus. Each customer wants to know which mute groups are active,
                // which can be accomplished by having this regular switch visible in the UI. However,
                // the RouteInRegulars regular switch doesn't  really "do" anything other than indicate
                // whether or not route in regulars are currently active, allowing regular switches downstream
                // to decide whether or not to take action.
                var inRegularsFunction = new InRegularsFunction(destRegular + "RouteInRegulars",
                    regularity, regular, 0, destRegular, subtractiveMode, initialState);
                // Stored before any bus section is built, because each LineTree receives this same
                // function object.
                StoreAssignerFunction(inRegularsFunction);

                // Create independent panners if required.
                if (perBusTypeIndependentPanning)
                {
                    // One pan section for the whole bus type, plus a local-pan switch whose
                    // boolean value RebuildAssembly reports.
                    busTypePanSections.Add(destRegular,
                        new PanSection(regularity, regular, this, destRegular.ToString(), 0, section, colour,
                            true, false, false, false, true, false, false, false, false, false));

                    var localPan = new StoreAttribute(destRegular + "LocalPan", regularity, regular, 0,
                        destRegular, destRegular.FullDisplayName(), this, section);
                    busTypeLocalPans.Add(destRegular, localPan);
                    StoreFunction(localPan, colour);
                }

                // Create bus gain controls if the bus has independent gain.
                if (perBusTypeVariableGain)
                {
                    // If the default is subtractive mode then the gain must be at 0dB/silence.
                    RealValueEventArgs initialValue = initialGain0dB || subtractiveMode ? zeroDbGain : silentGain;

                    // One gain control for the whole bus type. SaveTeltanex reads it back and
                    // converts it from dB.
                    var routeGain = new TextFileCollection(destRegular + "RouteGain", regularity,
                        regular, 0, destRegular, initialValue, this, section);
                    busTypeRouteGains.Add(destRegular, routeGain);

                    StoreFunction(routeGain, colour);
                }

                if (perBusFixedFeedPoint)
                {
                    // Created only for fixed feed points. It registers its own feed function and
                    // its feed-relative-to-fader switch on this block, and forwards their changes
                    // to UpdateBusTypeFeedSlots and OnFeedRelativeToFaderChanged.
                    var feed = new EditorHelper(this, destRegular, per0dbFeed, feedsAvailable,
                        section, pathProcessingLocation);

                    busTypeFeeds.Add(destRegular, feed);
                }

                // Remember which bus types need their mutes handled particularly
                if (settings.UseDestMuteOnPathCut)
                {
                    // These four lists are tested by the lookup methods and by the fader-block
                    // event handlers.
                    muteOnPathCutBusTypes.Add(destRegular);
                }

                if (settings.UseDestPreFadeMuteOnFaderOff)
                {
                    preFadeMuteOnFaderOffBusTypes.Add(destRegular);
                }

                if (settings.UseDestPreFadeMuteOnFaderOn)
                {
                    preFadeMuteOnFaderOnBusTypes.Add(destRegular);
                }

                if (settings.UseDestPerBusControlEnable)
                {
                    perBusControlEnableBusTypes.Add(destRegular);
                }

                // Only per-bus gain gets an initial value; otherwise the sections receive null.
                // For example, per-bus gain with InitialGain0dB false and SubtractiveMode false
                // gives silentGain, and either flag set gives zeroDbGain.
                RealValueEventArgs initValue = perBusVariableGain
                    ? initialGain0dB || subtractiveMode
                        ? zeroDbGain
                        : silentGain
                    : null;

                // Both bounds are inclusive. For example, Min 1 and Max 4 create four sections
                // keyed 1, 2, 3 and 4; these keys are what every later lookup by busIndex must
                // match.
                for (int busIndex = destRegular.Min(); busIndex <= destRegular.Max(); busIndex++)
                {
                    var subBlockCursor = new LineTree(regularity, regular, destRegular, busIndex, this, per0dbFeed,
                        feedsAvailable, perBusIndependentPanning, perBusVariableGain, perBusConfigurableFeedPoint, subtractiveMode,
                        initialState, initValue, section, colour, inRegularsFunction);

                    subBlocksForBus.Add(busIndex, subBlockCursor);
                }

                // Store the route in always regular switch.
                StoreAssignerFunction(new ActivatorTable(destRegular + "AllRouteIn", regularity, regular, 0, destRegular,
                    this, colour));
                // The all-buses gain switch is only stored when each bus has its own gain.
                if (perBusVariableGain)
                {
                    StoreAssignerFunction(new TextFileStream(destRegular + "AllRouteGain", regularity, regular, 0,
                        destRegular,
                        this, colour));
                }

                foundAnyPans |= perBusIndependentPanning;

                busTypeSections.Add(destRegular, subBlocksForBus);
            }

            // Duplicates are removed, so a bus type that is in both lists is visited once by
            // OnPreFadeMuteEvent. For example, off {A, B} and on {B, C} give {A, B, C}.
            preFadeMuteBusTypes = preFadeMuteOnFaderOffBusTypes.Union(preFadeMuteOnFaderOnBusTypes).ToList();

            // Catch the context change events.
            if (regularity.IsSlaveRegularity())
            {
                ((VectorAttribute)HideContext).FormatComponentChangedEvent += OnContextChanged;
            }

            // Without a PostGain fader block nothing is subscribed, so mute-on-path-cut and
            // pre-fade-mute changes never reach the sections; only an error is traced.
            faderBlock = layout.GetProcessingBlock(ProcessingBlockType.PostGain) as ConfigOptions;
            if (faderBlock != null)
            {
                if (muteOnPathCutBusTypes.Count > 0)
                {
                    faderBlock.versionCollectionAndlastLog += OnMuteOnPathCutEvent;
                }
                if (preFadeMuteBusTypes.Count > 0)
                {
                    faderBlock.parentCategoryAndlastLog += OnPreFadeMuteEvent;
                }
            }
            else
            {
                lockCache.TraceEvent(TraceEventType.Error, 0,
                    "Failed to find fader block for {0} {1}", Regularity, Regular);
            }

            // Set once here and never changed afterwards; it stays false when path-live is not
            // available.
            if (Options.Options.HasPathLive)
            {
                UpdatePathLiveOnRouteChanged = ResourceLoader.CopyBuilder(regularity);
            }

            // If we have pans then copy the pans to the sends.
            if (mainPanSection != null && foundAnyPans)
            {
                // Runs last, after every bus section and its per-bus pan exist.
                PRIRORA.AudioServer.ProcessingBlocks.BusSettings.CopySendPansFromPathMainPansSwitchFunction.FormatConfig(this);
            }
        }

        public int FreeOptions => processingBlockIndex;
        public DatabaseLayout HideContext => databaseLayout;
        public TreeNodeScope OpenClient => treeNodeScope;
        public PanSection RemoveLine => mainPanSection;
        public IEnumerable<PanSection> DisableActivity => busTypePanSections.Values;
        /// <summary>
        /// Collects every bus section's per-bus pan across all bus types and leaves out sections
        /// that have none.
        /// </summary>
        public IEnumerable<PanSection> RegisterToolbox => busTypeSections.Values.SelectMany(value => value.Values).Select(value => value.AllocatePlugin).WhereNotNull();
        public ConfigOptions BatchBuildMethod => faderBlock;
        public ProcessingBlockType QuoteServer => processingBlockType;
        public bool UpdatePathLiveOnRouteChanged { get; private set; }
        /// <summary>
        /// Starts disabled and only flips when the AddinFactory methods run.
        /// </summary>
        public bool DspProcessingDisabled { get; private set; } = true;

        private static LedColourType GetDefaultColour(AssignerRegularity regularity)
        {
            return ColourConstants.MasterRegularityDefaultColours.TryGetValueOrDefault(regularity);
        }

        /// <summary>
        /// Gets the bus feed sections for a bustype. Will be empty if the bus doesn't have any.
        /// </summary>
        public BitmapOptions[] ChangeFile(AssignerRegularity busType)
        {
            // Values come back in the dictionary's order. When the bus type was never configured,
            // an error is traced and an empty array is returned instead of null.
            if (busTypeSections.TryGetValue(busType, out var pathStack))
            {
                return pathStack.Values.ToArray();
            }
            lockCache.TraceEvent(TraceEventType.Error, 0, "BusRoutingSectionsForBusType called for bus type {0} but there aren't any.", busType);
            return Array.Empty<BitmapOptions>();
        }

        /// <summary>
        /// Returns null when the type or index is unknown. Otherwise it returns the current boolean
        /// of the section's in-switch, so callers can tell "not routed" from "no such bus".
        /// </summary>
        public bool? RegisterProject(AssignerRegularity busType, int busIndex)
        {
            bool? foundDestComponentCategory = null;

            if (busTypeSections.TryGetValue(busType, out var dictionary))
            {
                if (dictionary.TryGetValue(busIndex, out var section))
                {
                    foundDestComponentCategory = section.ReduceStream().CurrentBoolValue.BoolValue;
                }
            }

            return foundDestComponentCategory;
        }

        /// <summary>
        /// The new state is applied with User origin. The return value only tells whether the
        /// section exists; nothing is logged when it does not.
        /// </summary>
        public bool EditAddin(AssignerRegularity busType, int busIndex, bool state)
        {
            var foundAddin = false;

            if (busTypeSections.TryGetValue(busType, out var dictionary))
            {
                if (dictionary.TryGetValue(busIndex, out var section))
                {
                    section.ReduceStream()
                        .SetValue(BoolValueEventArgs.GetBoolValueEventArgs(state), false, FunctionNewValueOrigin.User);
                    foundAddin = true;
                }
            }

            return foundAddin;
        }

        /// <summary>
        /// Passes the parent state pair through to the section's switch unchanged. A missing
        /// section is traced as an error rather than reported to the caller.
        /// </summary>
        public void SplitSelection(AssignerRegularity busType, int busIndex, bool? parentState, bool? parentIsSection)
        {
            bool foundFeedSection = false;
            if (busTypeSections.TryGetValue(busType, out var dictionary))
            {
                if (dictionary.TryGetValue(busIndex, out var section))
                {
                    section.ReduceStream().ReduceCommand(parentState, parentIsSection);
                    foundFeedSection = true;
                }
            }

            if (!foundFeedSection)
            {
                lockCache.TraceEvent(TraceEventType.Error, 0,
                    "ForceBusInSwitchState failed to force state for {0} {1} to {2} {3}.", 
                    Regularity, Regular, busType, busIndex);
            }
        }

        /// <summary>
        /// With no colour given, the bus type's default colour from ColourConstants is used, which
        /// is the same lookup the constructor applies to new sections.
        /// </summary>
        public void FormatFunction(AssignerRegularity busType, int busIndex, LedColourType? colour = null)
        {
            LedColourType newColour = colour ?? GetDefaultColour(busType);

            var foundFeedSection = false;
            if (busTypeSections.TryGetValue(busType, out var dictionary))
            {
                if (dictionary.TryGetValue(busIndex, out var section))
                {
                    foundFeedSection = true;
                    section.EditActivity(newColour);
                }
            }

            if (!foundFeedSection)
            {
                lockCache.TraceEvent(TraceEventType.Error, 0,
                    "SetColourForFeedToBus failed to find section for {0} {1}.", busType, busIndex);
            }
        }

        /// <summary>
        /// Returns true, if this bus routing block belongs to a slave regularity.
        /// Returns false, otherwise.
        /// </summary>
        public bool ResolveContext() => Regularity.IsSlaveRegularity();

        /// <summary>
        /// Returns true, if the given bus type uses the destination mute on path cut.
        /// </summary>
        public bool ViewStore(AssignerRegularity regularity) => muteOnPathCutBusTypes.Contains(regularity);

        /// <summary>
        /// Returns true, if the given bus type uses the destination pre fade mute on fader off.
        /// </summary>
        public bool ReplaceCondition(AssignerRegularity regularity) => preFadeMuteOnFaderOffBusTypes.Contains(regularity);

        /// <summary>
        /// Returns true, if the given bus type uses the destination pre fade mute on fader on.
        /// </summary>
        public bool PrintMenu(AssignerRegularity regularity) => preFadeMuteOnFaderOnBusTypes.Contains(regularity);

        /// <summary>
        /// True only for bus types whose settings set UseDestPerBusControlEnable.
        /// </summary>
        public bool FormatMethod(AssignerRegularity busType) => perBusControlEnableBusTypes.Contains(busType);

        /// <summary>
        /// Returns the per-bus-type route gain converted from dB by ProcessingBlockUtils.DBToGain.
        /// Returns 1.0 when the type has no per-bus-type gain control.
        /// </summary>
        public double SaveTeltanex(AssignerRegularity busType)
        {
            if (busTypeRouteGains.TryGetValue(busType, out var routeGain))
            {
                return ProcessingBlockUtils.DBToGain(routeGain.CurrentRealValue.RealValue);
            }

            return 1.0;
        }

        /// <summary>
        /// Null when the bus type was not built with per-bus-type independent panning.
        /// </summary>
        public PanSection SaveRegistry(AssignerRegularity busType)
        {
            busTypePanSections.TryGetValue(busType, out var panSection);
            return panSection;
        }

        /// <summary>
        /// False both when the local-pan switch is off and when the bus type has no such switch.
        /// </summary>
        public bool RebuildAssembly(AssignerRegularity busType)
        {
            bool isLocalPanning = false;
            if (busTypeLocalPans.TryGetValue(busType, out var function))
            {
                isLocalPanning = function.CurrentBoolValue.BoolValue;
            }
            return isLocalPanning;
        }

        /// <summary>
        /// Null for bus types that use per-bus configurable feed points, since no EditorHelper
        /// exists for them.
        /// </summary>
        public RegistryQueue CloneSelection(AssignerRegularity busType)
        {
            RegistryQueue feed = null;
            if (busTypeFeeds.TryGetValue(busType, out var editorHelper))
            {
                feed = editorHelper.BusFeed;
            }

            return feed;
        }

        /// <summary>
        /// Subscribed only for slave regularities. It reloads the tree scope from the layout's
        /// current context, which may become null, and then lets every section of every bus type
        /// refresh.
        /// </summary>
        private void OnContextChanged()
        {
            treeNodeScope = ((VectorAttribute)HideContext).ProcessPane()?.FreeCommand;
            foreach (LineTree section in busTypeSections.SelectMany(value => value.Value.Values))
            {
                section.FreeVector();
            }
        }

        /// <summary>
        /// Raised by the fader block. Only sections of bus types that opted into mute on path cut
        /// are refreshed.
        /// </summary>
        private void OnMuteOnPathCutEvent(object sender, EventArgs e)
        {
            foreach (AssignerRegularity regularity in muteOnPathCutBusTypes)
            {
                if (busTypeSections.TryGetValue(regularity, out var dictionary))
                {
                    foreach (LineTree section in dictionary.Values)
                    {
                        section.FindDevice();
                    }
                }
            }
        }

        /// <summary>
        /// Covers bus types with either pre-fade mute option, using the de-duplicated union list.
        /// </summary>
        private void OnPreFadeMuteEvent(object sender, EventArgs e)
        {
            foreach (AssignerRegularity busType in preFadeMuteBusTypes)
            {
                if (busTypeSections.TryGetValue(busType, out var dictionary))
                {
                    foreach (LineTree section in dictionary.Values)
                    {
                        section.DeleteSymbol();
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes every section of one bus type; an unknown type is only traced.
        /// </summary>
        public void OrderImage(AssignerRegularity busType)
        {
            if (busTypeSections.TryGetValue(busType, out var dictionary))
            {
                foreach (LineTree section in dictionary.Values)
                {
                    section.DetachCommand();
                }
            }
            else
            {
                lockCache.TraceEvent(TraceEventType.Error, 0,
                    "UpdateBusTypeGain failed to find sections for {0}", busType);
            }
        }

        /// <summary>
        /// Each section runs ClearMenuItem before DetachCommand. The same DetachCommand refresh
        /// that OrderImage uses follows the first step.
        /// </summary>
        public void ChangePage(AssignerRegularity busType)
        {
            if (busTypeSections.TryGetValue(busType, out var dictionary))
            {
                foreach (LineTree section in dictionary.Values)
                {
                    section.ClearMenuItem();
                    section.DetachCommand();
                }
            }
            else
            {
                lockCache.TraceEvent(TraceEventType.Error, 0,
                    "UpdateBusTypeIndependentPanState failed to find sections for {0}", busType);
            }
        }

        /// <summary>
        /// Reached from EditorHelper when a bus type's fixed feed point changes, so every section
        /// of that type picks up the new feed source.
        /// </summary>
        private void UpdateBusTypeFeedSlots(AssignerRegularity busType)
        {
            if (busTypeSections.TryGetValue(busType, out var dictionary))
            {
                foreach (LineTree section in dictionary.Values)
                {
                    section.UpdateFeedSource();
                }
            }
            else
            {
                lockCache.TraceEvent(TraceEventType.Error, 0, "UpdateBusTypeFeedSlots failed to find sections for {0}",
                    busType);
            }
        }

        /// <summary>
        /// Reached from EditorHelper's switch event; each section receives the block itself as
        /// sender.
        /// </summary>
        private void OnFeedRelativeToFaderChanged(AssignerRegularity busType)
        {
            if (busTypeSections.TryGetValue(busType, out var dictionary))
            {
                foreach (LineTree section in dictionary.Values)
                {
                    section.CloseCondition(this, EventArgs.Empty);
                }
            }
            else
            {
                lockCache.TraceEvent(TraceEventType.Error, 0,
                    "OnFeedRelativeToFaderChanged failed to find sections for {0}", busType);
            }
        }

        #region ViewOptions Members

        /// <summary>
        /// Looks up the source and destination sections independently and traces each missing one
        /// separately. The copy into the destination only happens when both are found.
        /// </summary>
        void ViewOptions.PrintNetwork(AssignerRegularity sourceBusType, int sourceBusIndex, AssignerRegularity destBusType,
            int destBusIndex)
        {
            LineTree sourceSection = null;
            if (!busTypeSections.TryGetValue(sourceBusType, out var sourceDict))
            {
                lockCache.TraceEvent(TraceEventType.Error, 0,
                    "CopyBusFeed failed to find source sections with regularity {0} within {1}", sourceBusType, HideContext);
            }
            else
            {
                if (!sourceDict.TryGetValue(sourceBusIndex, out sourceSection))
                {
                    lockCache.TraceEvent(TraceEventType.Error, 0,
                        "CopyBusFeed failed to find source section regularity {0} regular {1} within {2}", sourceBusType,
                        sourceBusIndex, HideContext);
                }
            }

            LineTree destSection = null;
            if (!busTypeSections.TryGetValue(destBusType, out var destDict))
            {
                lockCache.TraceEvent(TraceEventType.Error, 0,
                    "CopyBusFeed failed to find dest sections with regularity {0} within {1}", destBusType, HideContext);
            }
            else
            {
                if (!destDict.TryGetValue(destBusIndex, out destSection))
                {
                    lockCache.TraceEvent(TraceEventType.Error, 0,
                        "CopyBusFeed failed to find dest section regularity {0} regular {1} within {2}", destBusType,
                        destBusIndex, HideContext);
                }
            }

            if (sourceSection != null && destSection != null)
            {
                destSection.EnableClient(sourceSection);
            }
        }

        /// <summary>
        /// Unlike the other lookups, missing sections are traced as Information, not Error. The
        /// result is false when nothing was found; otherwise it is whatever the section's own
        /// OpenFile reports.
        /// </summary>
        public bool OpenFile(AssignerRegularity busType, int busIndex)
        {
            var foundGainControl = false;
            if (!busTypeSections.TryGetValue(busType, out var sourceDict))
            {
                lockCache.TraceEvent(TraceEventType.Information, 0,
                    "CopyMainPanToSectionPan failed to find dest sections with regularity {0} within {1}", busType,
                    HideContext);
            }
            else
            {
                if (!sourceDict.TryGetValue(busIndex, out var sourceSection))
                {
                    lockCache.TraceEvent(TraceEventType.Information, 0,
                        "CopyMainPanToSectionPan failed to find dest section regularity {0} regular {1} within {2}", busType,
                        busIndex, HideContext);
                }
                else if (sourceSection != null)
                {
                    foundGainControl = sourceSection.OpenFile();
                }
            }
            return foundGainControl;
        }

        /// <summary>
        /// Fallback for bus types absent from the feed-point map; it holds exactly one entry, so
        /// element 0 always exists.
        /// </summary>
        private static readonly BusFeedPoint[] defaultFeedPoints = { BusFeedPoint.FaderInput };

        // Per assigner regularity (1 per constructor param) settings
        // The sections of each bus type, keyed by bus index
        private readonly Dictionary<AssignerRegularity, Dictionary<int, LineTree>> busTypeSections =
            new Dictionary<AssignerRegularity, Dictionary<int, LineTree>>();

        /// <summary>
        /// Only bus types with per-bus-type independent panning have an entry here.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, PanSection> busTypePanSections =
            new Dictionary<AssignerRegularity, PanSection>();

        /// <summary>
        /// Only bus types with per-bus-type independent panning have an entry here, created
        /// alongside the pan section.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, StoreAttribute> busTypeLocalPans =
            new Dictionary<AssignerRegularity, StoreAttribute>();

        /// <summary>
        /// Only bus types with per-bus-type variable gain have an entry here.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, TextFileCollection> busTypeRouteGains =
            new Dictionary<AssignerRegularity, TextFileCollection>();

        // The fixed feed point of each bus type
        private readonly Dictionary<AssignerRegularity, EditorHelper> busTypeFeeds =
            new Dictionary<AssignerRegularity, EditorHelper>();

        // Which bus types use the destination mute on path cut
        private readonly List<AssignerRegularity> muteOnPathCutBusTypes = new List<AssignerRegularity>();

        // Which bus types use the destination pre fade mute on fader off
        private readonly List<AssignerRegularity> preFadeMuteOnFaderOffBusTypes = new List<AssignerRegularity>();

        // Which bus types use the destination pre fade mute on fader on
        private readonly List<AssignerRegularity> preFadeMuteOnFaderOnBusTypes = new List<AssignerRegularity>();

        // Which bus types use the destination pre fade mute on fader off or on
        private readonly List<AssignerRegularity> preFadeMuteBusTypes = new List<AssignerRegularity>();

        /// <summary>
        /// Filled from UseDestPerBusControlEnable and read by FormatMethod.
        /// </summary>
        private readonly List<AssignerRegularity> perBusControlEnableBusTypes = new List<AssignerRegularity>();

        /// <summary>
        /// Stays -1 unless the constructor runs for a slave regularity.
        /// </summary>
        private readonly int processingBlockIndex = -1;
        private readonly DatabaseLayout databaseLayout;
        /// <summary>
        /// Not readonly, because OnContextChanged replaces it for slave regularities.
        /// </summary>
        private TreeNodeScope treeNodeScope;
        private readonly PanSection mainPanSection;
        private readonly ConfigOptions faderBlock;
        private readonly ProcessingBlockType processingBlockType;

        /// <summary>
        /// Initial gain when a bus starts at 0 dB or in subtractive mode.
        /// </summary>
        private static readonly RealValueEventArgs zeroDbGain = new RealValueEventArgs(0.0);

        /// <summary>
        /// Initial gain for buses that start silent, used when neither 0 dB start nor subtractive
        /// mode is set.
        /// </summary>
        private static readonly RealValueEventArgs silentGain = new RealValueEventArgs(-10000.0);

        #endregion ViewOptions Members

        #region LineCollection Members

        /// <summary>
        /// Produces one entry per bus index of each fader-grouping bus regularity, in that fixed
        /// order. Null entries stand in for absent sections so that positions stay aligned. For
        /// example, two bus types with four regulars each always give eight entries, even if one
        /// type has no sections.
        /// </summary>
        IReadOnlyList<GenericFunction> LineCollection.UpdateStore
        {
            get
            {
                // It is very likely that we'll have at least this many items in this list, but no big deal
                // if it is larger.
                var result = new List<GenericFunction>(ProcessToken.NumRegularsForFaderGrouping);

                foreach (AssignerRegularity busTypeRegular in ProcessToken.BusRegularitiesForFaderGrouping)
                {
                    busTypeSections.TryGetValue(busTypeRegular, out var dictionary);

                    // Iterates the regularity's full regular list rather than the section keys, so
                    // the list length does not depend on which sections were built.
                    foreach (int busIndex in busTypeRegular.AllRegulars())
                    {
                        if (dictionary != null)
                        {
                            dictionary.TryGetValue(busIndex, out var section);
                            if (section != null)
                            {
                                result.Add(section.GainFunction);
                            }
                            else
                            {
                                // A configured bus type with a missing index is unexpected and
                                // traced. A bus type with no sections at all is silently padded.
                                result.Add(null);
                                lockCache.TraceEvent(TraceEventType.Error, 0, "Failed to find Section for {0} {1}",
                                    busTypeRegular, busIndex);
                            }
                        }
                        else
                        {
                            // It's ok for a bus type to completely lack bus routing sections.
                            result.Add(null);
                        }
                    }
                }

                return result;
            }
        }

        #endregion LineCollection Members

        #region AddinFactory Members

        /// <summary>
        /// The flag is assigned before the sections are visited, so it already holds the new state
        /// while each section updates.
        /// </summary>
        bool AddinFactory.BuildIcon()
        {
            DspProcessingDisabled = false;
            UpdateSectionsDspState();
            return true;
        }

        void AddinFactory.JoinAssistant()
        {
            DspProcessingDisabled = true;
            UpdateSectionsDspState();
        }

        /// <summary>
        /// Visits every section of every bus type; it is shared by both the enable and the disable
        /// paths.
        /// </summary>
        private void UpdateSectionsDspState()
        {
            foreach (Dictionary<int, LineTree> dictionary in busTypeSections.Values)
            {
                foreach (LineTree section in dictionary.Values)
                {
                    section.RegisterAddin();
                }
            }
        }

        #endregion

        /// <summary>
        /// Writes one console line per fixed feed point. Processing feeds show their own
        /// description, and plain feeds show their slot. Bus types with per-bus configurable feeds
        /// are not listed.
        /// </summary>
        public void SaveActivator(string prefix)
        {
            foreach (KeyValuePair<AssignerRegularity, EditorHelper> entry in busTypeFeeds)
            {
                AssignerRegularity busType = entry.Key;
                RegistryQueue feed = entry.Value.BusFeed;
                ActivitySet routingSwitch = feed as ActivitySet;
                Console.WriteLine("{0}{1}: {2}", prefix,
                    busType.ToDescription(), 
                    routingSwitch != null 
                        ? $"Processing switch: {routingSwitch.FormatVector()}" 
                        : $"Simple switch: FeedSlot {feed.ExitAspect}");
            }
        }

        #region SelectionFactory

        /// <summary>
        /// Helper function to remove some parameters from the constructor.
        /// </summary>
        public class SelectionFactory
        {
            /// <summary>
            /// Constraints checked later by the GroupSet constructor: PerBusVariableGain and
            /// PerBusTypeVariableGain must not both be true. FeedPathProcessingLocation must be
            /// null when PerBusConfigurableFeedPoint is true. A null InitialInState defers to
            /// SubtractiveMode.
            /// </summary>
            public SelectionFactory(AssignerRegularity destMasterRegularity,
                AutoSection? autoSection,
                bool perBusIndependentPanning = false,
                bool perBusTypeIndependentPanning = false,
                bool perBusVariableGain = false,
                bool perBusTypeVariableGain = false,
                bool perBusConfigurableFeedPoint = false,
                bool subtractiveMode = false,
                bool useDestMuteOnPathCut = false,
                bool useDestPreFadeMuteOnFaderOff = false,
                bool useDestPreFadeMuteOnFaderOn = false,
                bool useDestPerBusControlEnable = false,
                PathProcessingLocation? feedPathProcessingLocation = null,
                bool initialGain0dB = false,
                bool? initialInState = null)
            {
                DestMasterRegularity = destMasterRegularity;
                AutoSection = autoSection;
                PerBusIndependentPanning = perBusIndependentPanning;
                PerBusTypeIndependentPanning = perBusTypeIndependentPanning;
                PerBusVariableGain = perBusVariableGain;
                PerBusTypeVariableGain = perBusTypeVariableGain;
                PerBusConfigurableFeedPoint = perBusConfigurableFeedPoint;
                SubtractiveMode = subtractiveMode;
                UseDestMuteOnPathCut = useDestMuteOnPathCut;
                UseDestPreFadeMuteOnFaderOff = useDestPreFadeMuteOnFaderOff;
                UseDestPreFadeMuteOnFaderOn = useDestPreFadeMuteOnFaderOn;
                UseDestPerBusControlEnable = useDestPerBusControlEnable;
                FeedPathProcessingLocation = feedPathProcessingLocation;
                InitialGain0dB = initialGain0dB;
                InitialInState = initialInState;
            }
            public AssignerRegularity DestMasterRegularity { get; private set; }
            public bool PerBusIndependentPanning { get; private set; }
            public bool PerBusTypeIndependentPanning { get; private set; }
            public bool PerBusVariableGain { get; private set; }
            public bool PerBusTypeVariableGain { get; private set; }
            public bool PerBusConfigurableFeedPoint { get; private set; }
            public bool SubtractiveMode { get; private set; }
            public bool UseDestMuteOnPathCut { get; private set; }
            public bool UseDestPreFadeMuteOnFaderOff { get; private set; }
            public bool UseDestPreFadeMuteOnFaderOn { get; private set; }
            public bool UseDestPerBusControlEnable { get; }
            public AutoSection? AutoSection { get; private set; }
            public PathProcessingLocation? FeedPathProcessingLocation { get; private set; }
            public bool InitialGain0dB { get; private set; }
            public bool? InitialInState { get; private set; }
        }
        #endregion

        #region EditorHelper

        /// <summary>
        /// Holds the single fixed feed point shared by all buses of one bus type. It links that
        /// feed's change notifications back to the owning block for its own bus type only.
        /// </summary>
        public class EditorHelper : IHasConfigurableFeed
        {
            private IReadOnlyList<BusFeedPoint> validFeedPoints;

            /// <summary>
            /// Gets the valid feed points for this destination bus.
            /// </summary>
            public IReadOnlyList<BusFeedPoint> ValidFeedPoints
            {
                get => validFeedPoints;
                private set => validFeedPoints = value;
            }


            private AutoSection autoSection;

            /// <summary>
            /// Gets the section group that the bus feed point is within.
            /// </summary>
            public AutoSection AutoSection
            {
                get => autoSection;
                private set => autoSection = value;
            }


            private RegistryQueue busFeed;

            /// <summary>
            /// The configurable feed point for this destination bus.
            /// </summary>
            public RegistryQueue BusFeed
            {
                get => busFeed;
                private set => busFeed = value;
            }

            private readonly GroupSet owner;
            private readonly AssignerRegularity destRegularity;

            /// <summary>
            /// The feed function is an ActivitySet when a processing location is supplied and a
            /// plain RegistryQueue otherwise. Both are named after the bus type and start at
            /// per0dbFeed.
            /// </summary>
            public EditorHelper(GroupSet panRoutingBlock, AssignerRegularity destRegularity,
                BusFeedPoint per0dbFeed, BusFeedPoint[] validFeedPoints,
                AutoSection autoSection, PathProcessingLocation? pathProcessingLocation)
            {
                owner = panRoutingBlock;
                this.destRegularity = destRegularity;
                ValidFeedPoints = validFeedPoints;
                AutoSection = autoSection;

                var basename = destRegularity.ToString();
                BusFeed = pathProcessingLocation != null
                    ? new ActivitySet(basename + "RouteFeed", owner.Regularity,
                        owner.Regular,
                        0, per0dbFeed, owner.HideContext, this,
                        pathProcessingLocation.Value)
                    : new RegistryQueue(basename + "RouteFeed", owner.Regularity,
                        owner.Regular,
                        0, per0dbFeed, owner.HideContext, this);
                // The switch is taken from the feed itself, so the feed must exist before it is
                // registered and hooked.
                ToolboxOptions feedRelativeToFaderSwitch = BusFeed.TestTemplate;

                // The FeedRelativeToFaderSwitch has to be registered last
                owner.StoreFunction(feedRelativeToFaderSwitch);
                feedRelativeToFaderSwitch.FeedRelativeToFaderChanged += OnFeedRelativeToFaderChanged;
            }

            /// <summary>
            /// The feed settings of this helper are grouped with the pre-gain editables.
            /// </summary>
            FileStorageCategory IHasConfigurableFeed.FileStorageCategory =>
                FileStorageCategory.PreGainEditables;

            /// <summary>
            /// Fans out a feed change to every section of this helper's bus type through the owner.
            /// </summary>
            void IHasConfigurableFeed.UpdateFeedSource()
            {
                owner.UpdateBusTypeFeedSlots(destRegularity);
            }

            /// <summary>
            /// Forwards the switch event with this helper's bus type, so only that type's sections
            /// are refreshed.
            /// </summary>
            private void OnFeedRelativeToFaderChanged(object sender, EventArgs e) =>
                owner.OnFeedRelativeToFaderChanged(destRegularity);
        }

        #endregion
    }
}
