/*
 * Builds and holds the routing state from one owning path to a set of destination bus types, keyed
 * by AssignerRegularity. The constructor walks one AssistantManager per destination and creates a
 * ComponentHelper for each of its regulars, plus optional type-level pan, local-pan and gain
 * functions and, unless the feed point is per-bus configurable, a StoreFactory holding the type's
 * feed. Fader-block events, owner component changes, DSP enable/disable and feed changes are all
 * fanned out to the affected sections. The remaining public methods look up a section or
 * type-level function by bus type and regular, returning null, false, 1.0 or an empty array when
 * none exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using static PRIRORA.AudioServer.PathLib.Path;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlocks.BusSettings;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Lookups that miss a bus type or regular never throw here; they either return a neutral value
    /// or write an Error or Information trace through TraceSource, which only passes Warning and
    /// above.
    /// </summary>
    internal class DirectoryContext : ProcessingBlock, DeploymentTable, PartitionToken, StubFactory, ControlTree
    {
        public static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("BusRoutingBlock", SourceLevels.Warning);

        /// <summary>
        /// Fallback feed list for a destination bus type that has no entry in the constructor's
        /// feed map; its first element becomes the initial feed.
        /// </summary>
        private static readonly BusFeedPoint[] AvailableFeedSources = {BusFeedPoint.PostAll};
        /// <summary>
        /// Shared default for type-level and per-bus gains when the initial gain is 0 dB or the
        /// destination is in subtractive mode; ReplaceStub reads these gain values as dB.
        /// </summary>
        private static readonly RealValueEventArgs ChildSubtractiveGainValue = new RealValueEventArgs(0.0);
        /// <summary>
        /// Default gain used when neither InitialGain0dB nor SubtractiveMode is set for a
        /// destination.
        /// </summary>
        private static readonly RealValueEventArgs SubtractiveGainValue = new RealValueEventArgs(-10000.0);

        /// <summary>
        /// Stays -1 unless JoinVector is true at construction, in which case it is the index
        /// PathInfo returns for the processing block type.
        /// </summary>
        private readonly int pathIndex;
        private readonly BuilderInvoker ownerPath;
        /// <summary>
        /// Not readonly because ChangeToolbar replaces it whenever the owner's component changes;
        /// at construction it is only set for a master regularity and is null if the owner is not a
        /// SelectionResolver.
        /// </summary>
        private SelectionResolver mainPath;
        private readonly PanSection mainPan;
        private readonly DirectoryInvoker faderBlock;
        private readonly ProcessingBlockType processingBlockType;
        /// <summary>
        /// Two-level map from destination bus type to regular number to its section; every
        /// per-section operation below goes through it.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, Dictionary<int, ComponentHelper>> sectionsByBus;
        private readonly Dictionary<AssignerRegularity, PanSection> busTypePanSections;
        private readonly Dictionary<AssignerRegularity, AssemblyToken> busTypeLocalPans;
        private readonly Dictionary<AssignerRegularity, FormHelper> busTypeGains;
        /// <summary>
        /// Has an entry only for bus types whose options did not ask for a per-bus configurable
        /// feed point.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, StoreFactory> busFeedData;
        /// <summary>
        /// These four lists are filled from the per-destination option flags and answer the
        /// DetachForm, SplitFile, EditLine and FindOutline queries.
        /// </summary>
        private readonly List<AssignerRegularity> muteOnPathCutBuses;
        private readonly List<AssignerRegularity> preFadeMuteOnFaderOffBuses;
        private readonly List<AssignerRegularity> preFadeMuteOnFaderOnBuses;
        /// <summary>
        /// Union of the two pre-fade lists, built once after the option loop, so a bus type flagged
        /// in both is refreshed only once per fader event.
        /// </summary>
        private readonly List<AssignerRegularity> preFadeMuteBuses;
        private readonly List<AssignerRegularity> perBusControlEnableBuses;

        private bool updatePathLiveOnRouteChanged;
        /// <summary>
        /// Starts true and is only changed through the ControlTree SortMenu and ProcessControl
        /// members.
        /// </summary>
        private bool dspProcessingDisabled;

        /// <summary>
        /// The options sequence and the feed map must be non-null, as asserted; each option must
        /// name a different destination bus type, since the dictionaries are filled with Add and a
        /// repeated type throws ArgumentException.
        /// </summary>
        public DirectoryContext(AssignerRegularity nameToken, int reasonCount, BuilderInvoker syncObjectLength,
            AutoSection activeKeywords, IEnumerable<AssistantManager> activeNames, IReadOnlyDictionary<AssignerRegularity, BusFeedPoint[]> colorEnabled,
            ProcessingBlockType reasonInstance)
            : base(nameToken, reasonCount, activeKeywords)
        {
            pathIndex = -1;
            sectionsByBus = new Dictionary<AssignerRegularity, Dictionary<int, ComponentHelper>>();
            busTypePanSections = new Dictionary<AssignerRegularity, PanSection>();
            busTypeLocalPans = new Dictionary<AssignerRegularity, AssemblyToken>();
            busTypeGains = new Dictionary<AssignerRegularity, FormHelper>();
            busFeedData = new Dictionary<AssignerRegularity, StoreFactory>();
            muteOnPathCutBuses = new List<AssignerRegularity>();
            preFadeMuteOnFaderOffBuses = new List<AssignerRegularity>();
            preFadeMuteOnFaderOnBuses = new List<AssignerRegularity>();
            perBusControlEnableBuses = new List<AssignerRegularity>();
            dspProcessingDisabled = true;

            PriroraAssert.Assert(syncObjectLength != null);
            PriroraAssert.Assert(activeNames != null);
            PriroraAssert.Assert(colorEnabled != null);

            ownerPath = syncObjectLength;
            processingBlockType = reasonInstance;

            if(AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                mainPath = syncObjectLength as SelectionResolver;
            }

            if(syncObjectLength.GetProcessingBlock(ProcessingBlockType.PanBlock) is PanProcessingBlock pan)
            {
                mainPan = pan.PanSection;
            }

            if(JoinVector())
            {
                // Only slave-type paths get a path index; for all others DeployBuilder keeps
                // returning -1.
                pathIndex = Singleton<PathInfo>.Instance.ClearFile(reasonInstance);
            }

            var sendPan = false;

            foreach(AssistantManager options in activeNames)
            {
                var destMasterRegularity = options.DestMasterRegularity;
                var perBusIndependentPanning = options.PerBusIndependentPanning;
                var perBusTypeIndependentPanning = options.PerBusTypeIndependentPanning;
                var perBusVariableGain = options.PerBusVariableGain;
                var perBusTypeVariableGain = options.PerBusTypeVariableGain;
                var perBusConfigurableFeedPoint = options.PerBusConfigurableFeedPoint;
                var hasEitherGainFunction = !perBusConfigurableFeedPoint;
                var subtractiveMode = options.SubtractiveMode;
                var feedPathProcessingLocation = options.FeedPathProcessingLocation;
                // An explicit initial in-state wins; otherwise it follows subtractive mode, e.g.
                // InitialInState null with SubtractiveMode true gives an initial state of true.
                var nextState = options.InitialInState ?? subtractiveMode;
                var gain0dB = options.InitialGain0dB;

                // Per-bus and per-type variable gain are mutually exclusive, and a processing
                // location for the feed path only makes sense when the feed is held per type by
                // StoreFactory, not per bus.
                PriroraAssert.Assert(!(perBusVariableGain && perBusTypeVariableGain));
                PriroraAssert.Assert(!perBusConfigurableFeedPoint || !feedPathProcessingLocation.HasValue);

                // An option's own AutoSection overrides the block's base AutoSection for every
                // function created for this destination.
                var toolbox = options.AutoSection ?? base.AutoSection;
                // The first configured feed point is the starting feed; an empty configured array
                // would make the index below throw IndexOutOfRangeException.
                var feedArray = colorEnabled.TryGetValue(destMasterRegularity, out BusFeedPoint[] configuredFeeds) ? configuredFeeds : AvailableFeedSources;
                var feed = feedArray[0];

                var ledColourType = IncreaseControl(destMasterRegularity);

                Dictionary<int, ComponentHelper> busRouteSections = new Dictionary<int, ComponentHelper>();

                // One grouping function per destination type, named from the type, is shared by
                // every ComponentHelper of that type created in the loop below.
                var faderGroupingFunction = new InRegularsFunction(destMasterRegularity + "RouteInRegulars", nameToken,
                    reasonCount, 0, destMasterRegularity, subtractiveMode, nextState);

                StoreAssignerFunction(faderGroupingFunction);

                if(perBusTypeIndependentPanning)
                {
                    busTypePanSections.Add(destMasterRegularity,
                        new PanSection(nameToken, reasonCount, this, destMasterRegularity.ToString(), 0, toolbox, ledColourType,
                            true, false, false, false, true, false, false, false, false, false));

                    var typeIndependentPan = new AssemblyToken(destMasterRegularity + "LocalPan", nameToken, reasonCount, 0, destMasterRegularity, AssignerRegularityNamesHelper.FullDisplayName(destMasterRegularity), this, toolbox);
                    busTypeLocalPans.Add(destMasterRegularity, typeIndependentPan);
                    StoreFunction(typeIndependentPan, ledColourType);
                }

                if(perBusTypeVariableGain)
                {
                    // Worked case: InitialGain0dB false and SubtractiveMode false pick
                    // SubtractiveGainValue (-10000.0); setting either flag picks 0.0 instead.
                    var defaultValue = gain0dB || subtractiveMode ? ChildSubtractiveGainValue : SubtractiveGainValue;
                    var typeGain = new FormHelper(destMasterRegularity + "RouteGain", nameToken, reasonCount, 0, destMasterRegularity, defaultValue, this, toolbox);
                    busTypeGains.Add(destMasterRegularity, typeGain);
                    StoreFunction(typeGain, ledColourType);
                }

                // Despite its name this flag is just the inverse of the per-bus configurable feed
                // point, so the feed is held either here per type or inside each section, never
                // both.
                if(hasEitherGainFunction)
                {
                    StoreFactory userData = new StoreFactory(this, destMasterRegularity, feed, feedArray, toolbox, feedPathProcessingLocation);
                    busFeedData.Add(destMasterRegularity, userData);
                }


                if(options.UseDestMuteOnPathCut)
                {
                    muteOnPathCutBuses.Add(destMasterRegularity);
                }

                if(options.UseDestPreFadeMuteOnFaderOff)
                {
                    preFadeMuteOnFaderOffBuses.Add(destMasterRegularity);
                }

                if(options.UseDestPreFadeMuteOnFaderOn)
                {
                    preFadeMuteOnFaderOnBuses.Add(destMasterRegularity);
                }

                if(options.UseDestPerBusControlEnable)
                {
                    perBusControlEnableBuses.Add(destMasterRegularity);
                }

                // Null when the destination has no per-bus variable gain, otherwise the same 0.0
                // or -10000.0 choice as the type-level gain.
                var defGain = perBusVariableGain
                    ? gain0dB || subtractiveMode
                        ? ChildSubtractiveGainValue
                        : SubtractiveGainValue
                    : null;

                // Creates one section per regular in the inclusive range from Min to Max of the
                // destination type, e.g. Min 1 and Max 4 give sections keyed 1, 2, 3 and 4; if Min
                // exceeds Max the type gets an empty map.
                for(var n = AssignerRegularityHelper.Min(destMasterRegularity); n <= AssignerRegularityHelper.Max(destMasterRegularity); n++)
                {
                    busRouteSections.Add(n,
                        new ComponentHelper(nameToken, reasonCount, destMasterRegularity, n, this, feed, feedArray, perBusIndependentPanning, perBusVariableGain,
                            perBusConfigurableFeedPoint, subtractiveMode, nextState, defGain, toolbox, ledColourType, faderGroupingFunction));
                }

                // An all-routes-in function is registered for every destination, while the
                // all-routes-gain function below exists only when each bus has its own gain.
                StoreAssignerFunction(new ImageType(destMasterRegularity + "AllRouteIn", nameToken, reasonCount, 0,
                    destMasterRegularity, this, ledColourType));

                if(perBusVariableGain)
                {
                    StoreAssignerFunction(new GroupAttribute(destMasterRegularity + "AllRouteGain", nameToken,
                        reasonCount, 0, destMasterRegularity, this, ledColourType));
                }

                // Accumulates over all destinations so the send-pan copy at the end runs if any
                // destination uses independent per-bus panning.
                sendPan |= perBusIndependentPanning;
                sectionsByBus.Add(destMasterRegularity, busRouteSections);
            }

            // Must follow the loop, because both pre-fade lists are still being filled inside it.
            preFadeMuteBuses = preFadeMuteOnFaderOffBuses.Union(preFadeMuteOnFaderOnBuses).ToList();

            // Only slave-type blocks track changes of the owner's component, which is what lets
            // ChangeToolbar re-resolve mainPath and refresh the sections.
            if(AssignerRegularityHelper.IsSlaveRegularity(nameToken))
            {
                ((MenuItemEventArgs)ListAssembly).FormatComponentChangedEvent += ChangeToolbar;
            }

            // The fader handlers are attached only when some destination needs them; without a
            // fader block the mute-on-cut and pre-fade mute options are logged as an error and
            // then have no effect.
            faderBlock = syncObjectLength.GetProcessingBlock(ProcessingBlockType.FaderBlock) as DirectoryInvoker;
            if(faderBlock != null)
            {
                if(muteOnPathCutBuses.Count > 0)
                {
                    faderBlock.queryHeaderAndreasonCount += BuildStore;
                }

                if(preFadeMuteBuses.Count > 0)
                {
                    faderBlock.namesLengthAndreasonCount += RegisterLine;
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find fader block for {0} {1}", Regularity, Regular);
            }

            // Left at its default of false when the path-live option is off.
            if(Options.Options.HasPathLive)
            {
                UpdatePathLiveOnRouteChanged = XmlFileDesigner.SortVector(nameToken);
            }

            if(mainPan != null && sendPan)
            {
                // must do after initial state of faders set (via states and room load. But before pan folder states applied via 
                // disk states.)
                CopySendPansFromPathMainPansSwitchFunction.CheckCondition(this);
            }
        }

        public int DeployBuilder => pathIndex;
        public BuilderInvoker ListAssembly => ownerPath;
        public SelectionResolver RemoveVector => mainPath;
        public PanSection AttachBitmap => mainPan;
        public IEnumerable<PanSection> FormatTeltanex => busTypePanSections.Values;

        /// <summary>
        /// Collects the own pan of every section across all bus types, skipping sections that have
        /// none.
        /// </summary>
        public IEnumerable<PanSection> SaveImage => sectionsByBus.Values
            .SelectMany(sections => sections.Values)
            .Select(section => section.FindDialog)
            .WhereNotNull();

        public DirectoryInvoker ProcessProject => faderBlock;
        public ProcessingBlockType ResolveCondition => processingBlockType;

        public bool UpdatePathLiveOnRouteChanged
        {
            get => updatePathLiveOnRouteChanged;
            private set => updatePathLiveOnRouteChanged = value;
        }

        public bool DspProcessingDisabled
        {
            get => dspProcessingDisabled;
            private set => dspProcessingDisabled = value;
        }

        /// <summary>
        /// Default LED colour for a destination type from the colour table, or NotSet when the type
        /// has no entry.
        /// </summary>
        private static LedColourType IncreaseControl(AssignerRegularity nameToken)
        {
            return DictionaryHelperFunctions.TryGetValueOrDefault(ColourConstants.MasterRegularityDefaultColours, nameToken, LedColourType.NotSet);
        }

        /// <summary>
        /// Returns a fresh array of the type's sections in dictionary order; an unknown bus type
        /// gives an empty array and an error trace instead of null.
        /// </summary>
        public AspectLayout[] ConnectServer(AssignerRegularity nameToken)
        { 
            if(sectionsByBus.TryGetValue(nameToken, out var sections))
            {
                return sections.Values.ToArray();
            }
            TraceSource.TraceEvent(TraceEventType.Error, 0, "BusRoutingSectionsForBusType called for bus type {0} but there aren't any.", nameToken);
            return Array.Empty<AspectLayout>();
        }

        /// <summary>
        /// Null means the bus type or regular is unknown; otherwise it is the current bool of the
        /// section's ReplaceDomain function.
        /// </summary>
        public bool? FreeDialog(AssignerRegularity nameToken, int reasonCount)
        {
            bool? reverseFreeData = null;
            if(sectionsByBus.TryGetValue(nameToken, out var sections))
            {
                if(sections.TryGetValue(reasonCount, out var section))
                {
                    reverseFreeData = section.ReplaceDomain().CurrentBoolValue.BoolValue;
                }
            }
            
            return reverseFreeData;
        }

        /// <summary>
        /// Sets the section's ReplaceDomain value and reports whether the section was found; unlike
        /// CloseAction, a miss is not traced.
        /// </summary>
        public bool DisposeWindow(AssignerRegularity nameToken, int reasonCount, bool syncObjectLength)
        {
            var success = false;
            if(sectionsByBus.TryGetValue(nameToken, out var sections))
            {
                if(sections.TryGetValue(reasonCount, out var section))
                {
                    section.ReplaceDomain().SetValue(BoolValueEventArgs.GetBoolValueEventArgs(syncObjectLength), false);
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Passes both nullable values straight to the section's EditDrive; a missing bus type or
        /// regular is only traced, not thrown.
        /// </summary>
        public void CloseAction(AssignerRegularity nameToken, int reasonCount, bool? syncObjectLength, bool? activeKeywords)
        {
            var success = false;
            if(sectionsByBus.TryGetValue(nameToken, out var sections))
            {
                if(sections.TryGetValue(reasonCount, out var section))
                {
                    section.ReplaceDomain().EditDrive(syncObjectLength, activeKeywords);
                    success = true;
                }
            }

            if(!success)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "ForceBusInSwitchState failed to force state for {0} {1} to {2} {3}.", Regularity, Regular,
                    nameToken, reasonCount);
            }
        }

        /// <summary>
        /// Without an explicit colour the bus type's default from IncreaseControl is used, which
        /// may be NotSet.
        /// </summary>
        public void ViewView(AssignerRegularity nameToken, int reasonCount, LedColourType? syncObjectLength = null)
        {
            var colour = syncObjectLength ?? IncreaseControl(nameToken);
            var success = false;

            if(sectionsByBus.TryGetValue(nameToken, out var sections))
            {
                if(sections.TryGetValue(reasonCount, out var section))
                {
                    success = true;
                    section.PublishControl(colour);
                }
            }

            if(!success)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "SetColourForFeedToBus failed to find section for {0} {1}.", nameToken, reasonCount);
            }
        }

        /// <summary>
        /// True for a slave-type regularity; the constructor uses it to decide whether to ask
        /// PathInfo for a path index.
        /// </summary>
        public bool JoinVector()
        {
            return AssignerRegularityHelper.IsSlaveRegularity(Regularity);
        }

        public bool DetachForm(AssignerRegularity nameToken)
        {
            return muteOnPathCutBuses.Contains(nameToken);
        }

        public bool SplitFile(AssignerRegularity nameToken)
        {
            return preFadeMuteOnFaderOffBuses.Contains(nameToken);
        }

        public bool EditLine(AssignerRegularity nameToken)
        {
            return preFadeMuteOnFaderOnBuses.Contains(nameToken);
        }

        public bool FindOutline(AssignerRegularity nameToken)
        {
            return perBusControlEnableBuses.Contains(nameToken);
        }

        /// <summary>
        /// Converts the type-level gain from dB through DBToGain; bus types with no type-level gain
        /// function give 1.0.
        /// </summary>
        public double ReplaceStub(AssignerRegularity nameToken)
        {
            return busTypeGains.TryGetValue(nameToken, out var bp)
                ? ProcessingBlockUtils.DBToGain(bp.CurrentRealValue.RealValue)
                : 1.0;
        }

        /// <summary>
        /// Null when the destination was not configured with per-type independent panning.
        /// </summary>
        public PanSection ReduceCondition(AssignerRegularity nameToken)
        {
            busTypePanSections.TryGetValue(nameToken, out var pan);
            return pan;
        }

        /// <summary>
        /// False when the bus type has no local pan function, otherwise that function's current
        /// bool.
        /// </summary>
        public bool InsertToolbox(AssignerRegularity nameToken)
        {
            var exclude = false;

            if(busTypeLocalPans.TryGetValue(nameToken, out var pct))
            {
                exclude = pct.CurrentBoolValue.BoolValue;
            }

            return exclude;
        }

        /// <summary>
        /// Null for bus types whose feed is configured per bus, since no StoreFactory was created
        /// for them.
        /// </summary>
        public DeploymentScope FreeDomain(AssignerRegularity nameToken)
        {
            DeploymentScope busFeed = null;

            if(busFeedData.TryGetValue(nameToken, out StoreFactory data))
            {
                busFeed = data.BusFeed;
            }

            return busFeed;
        }

        /// <summary>
        /// Handler for the owner's component change, subscribed only for slave types: mainPath
        /// becomes null if ProcessLine returns null, and every section of every bus type is then
        /// told to update.
        /// </summary>
        private void ChangeToolbar()
        {
            var pathMain = ((MenuItemEventArgs)ListAssembly).ProcessLine();
            mainPath = pathMain?.UpdateWindow;

            foreach(ComponentHelper section in sectionsByBus.SelectMany(entry => entry.Value.Values))
            {
                section.ChangeToolbar();
            }
        }

        /// <summary>
        /// Fader-block handler, attached only when at least one destination uses mute on path cut;
        /// only those destinations' sections are updated.
        /// </summary>
        private void BuildStore(object sender, EventArgs e)
        {
            foreach(AssignerRegularity busRegularity in muteOnPathCutBuses)
            {
                if(sectionsByBus.TryGetValue(busRegularity, out var sections))
                {
                    foreach(ComponentHelper busRouteSection in sections.Values)
                    {
                        busRouteSection.UpdateOptions();
                    }
                }
            }
        }

        /// <summary>
        /// Fader-block handler for both pre-fade mute options; it walks the deduplicated union so
        /// each flagged type is visited once.
        /// </summary>
        private void RegisterLine(object sender, EventArgs e)
        {
            foreach(AssignerRegularity busRegularity in preFadeMuteBuses)
            {
                if(sectionsByBus.TryGetValue(busRegularity, out var sections))
                {
                    foreach(ComponentHelper busRouteSection in sections.Values)
                    {
                        busRouteSection.SaveBitmap();
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes every section of one bus type; an unknown type only produces an error trace.
        /// </summary>
        public void CheckView(AssignerRegularity nameToken)
        {
            if(sectionsByBus.TryGetValue(nameToken, out var sections))
            {
                foreach(ComponentHelper section in sections.Values)
                {
                    section.RegisterAssistant();
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateBusTypeGain failed to find sections for {0}", nameToken);
            }
        }

        /// <summary>
        /// Like CheckView, but each section first runs ResolveMenu before RegisterAssistant.
        /// </summary>
        public void ClearMethod(AssignerRegularity nameToken)
        {
            if(sectionsByBus.TryGetValue(nameToken, out var sections))
            {
                foreach(ComponentHelper section in sections.Values)
                {
                    section.ResolveMenu();
                    section.RegisterAssistant();
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateBusTypeIndependentPanState failed to find sections for {0}", nameToken);
            }
        }

        /// <summary>
        /// Reached from StoreFactory through IHasConfigurableFeed.UpdateFeedSource, so a change of
        /// a type-level feed is pushed to every section of that type.
        /// </summary>
        private void EditProcess(AssignerRegularity busRegularity)
        {
            if(sectionsByBus.TryGetValue(busRegularity, out var sections))
            {
                foreach(ComponentHelper section in sections.Values)
                {
                    section.UpdateFeedSource();
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateBusTypeFeedSlots failed to find sections for {0}", busRegularity);
            }
        }

        /// <summary>
        /// Reached from StoreFactory when its feed function raises FeedRelativeToFaderChanged; each
        /// section receives the event with this block as sender.
        /// </summary>
        private void DetachPane(AssignerRegularity busRegularity)
        {
            if(sectionsByBus.TryGetValue(busRegularity, out var sections))
            {
                foreach(ComponentHelper section in sections.Values)
                {
                    section.DetachPane(this, EventArgs.Empty);
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "OnFeedRelativeToFaderChanged failed to find sections for {0}",
                    busRegularity);
            }
        }

        /// <summary>
        /// Copies the feed of one section onto another, possibly of a different bus type; source
        /// and destination are looked up independently so each missing side is traced, and nothing
        /// is copied unless both are found.
        /// </summary>
        void PartitionToken.HideResource(AssignerRegularity nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords)
        {
            ComponentHelper source = null;
            ComponentHelper dest = null;

            if(!sectionsByBus.TryGetValue(nameToken, out var sources))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "CopyBusFeed failed to find source sections with regularity {0} within {1}", nameToken, ListAssembly);
            }
            else if(!sources.TryGetValue(reasonCount, out source))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "CopyBusFeed failed to find source section regularity {0} regular {1} within {2}", nameToken, reasonCount,
                    ListAssembly);
            }

            if(!sectionsByBus.TryGetValue(syncObjectLength, out var dests))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "CopyBusFeed failed to find dest sections with regularity {0} within {1}", syncObjectLength, ListAssembly);
            }
            else if(!dests.TryGetValue(activeKeywords, out dest))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "CopyBusFeed failed to find dest section regularity {0} regular {1} within {2}", syncObjectLength, activeKeywords,
                    ListAssembly);
            }

            if(source != null && dest != null)
            {
                dest.AttachDirectory(source);
            }
        }

        /// <summary>
        /// Returns the section's own EnableDevice result, or false when the bus type or regular is
        /// unknown; misses are traced at Information level, not as errors.
        /// </summary>
        public bool EnableDevice(AssignerRegularity nameToken, int reasonCount)
        {
            bool success = false;
            if(!sectionsByBus.TryGetValue(nameToken, out var sources))
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    "CopyMainPanToSectionPan failed to find dest sections with regularity {0} within {1}", nameToken, ListAssembly);
            }
            else if(!sources.TryGetValue(reasonCount, out var source))
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    "CopyMainPanToSectionPan failed to find dest section regularity {0} regular {1} within {2}", nameToken, reasonCount, ListAssembly);
            }
            else if(source != null)
            {
                success = source.EnableDevice();
            }

            return success;
        }

        /// <summary>
        /// Builds one entry per regular of every fader-grouping bus type, in order, with null where
        /// this block has no section, so positions line up across blocks. E.g. two grouping types
        /// of four regulars each, with only the first routed here, give four gain functions
        /// followed by four nulls. A missing regular within a known type is traced; a missing type
        /// is not.
        /// </summary>
        IReadOnlyList<GenericFunction> DeploymentTable.RemoveForm
        {
            get
            {
                var functions = new List<GenericFunction>(OutlineStack.NumRegularsForFaderGrouping);

                foreach(var busRegularity in OutlineStack.BusRegularitiesForFaderGrouping)
                {
                    sectionsByBus.TryGetValue(busRegularity, out var regToSection);
                    foreach(var reg in AssignerRegularityHelper.AllRegulars(busRegularity))
                    {
                        if(regToSection != null)
                        {
                            regToSection.TryGetValue(reg, out var section);
                            if(section != null)
                            {
                                functions.Add(section.GainFunction);
                            }
                            else
                            {
                                functions.Add(null);
                                TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find Section for {0} {1}",
                                    busRegularity, reg);
                            }
                        }
                        else
                        {
                            functions.Add(null);
                        }
                    }
                }

                return functions;
            }
        }

        /// <summary>
        /// Clears the disabled flag before telling the sections, so each section sees the new value
        /// when HideDrive runs.
        /// </summary>
        bool ControlTree.SortMenu()
        {
            DspProcessingDisabled = false;
            AllocateSolution();
            return true;
        }

        /// <summary>
        /// Sets the disabled flag first, then notifies every section, mirroring SortMenu.
        /// </summary>
        void ControlTree.ProcessControl()
        {
            DspProcessingDisabled = true;
            AllocateSolution();
        }
        
        /// <summary>
        /// Calls HideDrive on every section of every bus type, regardless of which flag change
        /// triggered it.
        /// </summary>
        private void AllocateSolution()
        {
            foreach(var outerDic in sectionsByBus.Values)
            {
                foreach(var inner in outerDic.Values)
                {
                    inner.HideDrive();
                }
            }
        }

        /// <summary>
        /// Writes one console line per type-level feed, prefixed by the given text; feeds created
        /// with a processing location print their own view, others print RebuildStream.
        /// </summary>
        public void ProcessSymbol(string nameToken)
        {
            foreach(KeyValuePair<AssignerRegularity, StoreFactory> kvp in busFeedData)
            {
                var busRegularity = kvp.Key;
                var busFeed = kvp.Value.BusFeed;

                switch(busFeed)
                {
                    case XmlFileAttribute sbf:
                        Console.WriteLine("{0}{1}: Processing switch: {2}", nameToken, EnumExtensions.ToDescription(busRegularity),
                            sbf.PrintView());
                        break;
                    default:
                        Console.WriteLine("{0}{1}: Simple switch: FeedSlot {2}", nameToken, EnumExtensions.ToDescription(busRegularity),
                            busFeed.RebuildStream);
                        break;
                }
            }
        }

        /// <summary>
        /// Per-destination routing options read once by the DirectoryContext constructor; all
        /// values are set in the constructor and cannot change afterwards.
        /// </summary>
        public class AssistantManager
        {
            private AssignerRegularity destMasterRegularity;
            private bool perBusIndependentPanning;
            private bool perBusTypeIndependentPanning;
            private bool perBusVariableGain;
            private bool perBusTypeVariableGain;
            private bool perBusConfigurableFeedPoint;
            private bool subtractiveMode;
            private bool useDestMuteOnPathCut;
            private bool useDestPreFadeMuteOnFaderOff;
            private bool useDestPreFadeMuteOnFaderOn;
            private readonly bool useDestPerBusControlEnable;
            private AutoSection? autoSection;
            private PathProcessingLocation? feedPathProcessingLocation;
            private bool initialGain0dB;
            private bool? initialInState;

            /// <summary>
            /// Parameters map by position: after the bus type and AutoSection come independent pan,
            /// type pan, variable gain, type gain, configurable feed point, subtractive mode, the
            /// three mute flags, control enable, feed path processing location, initial 0 dB gain
            /// and initial in-state.
            /// </summary>
            public AssistantManager(AssignerRegularity nameToken, AutoSection? reasonCount, bool syncObjectLength = false, bool activeKeywords = false, bool activeNames = false, bool colorEnabled = false, bool reasonInstance = false, bool keywords = false, bool firstId = false,
                bool parentData = false, bool wrapperCache = false, bool handlerAvailable = false, PathProcessingLocation? wrapperLength = null, bool optionsCache = false, bool? nextKeywords = null)
            {
                DestMasterRegularity = nameToken;
                AutoSection = reasonCount;
                PerBusIndependentPanning = syncObjectLength;
                PerBusTypeIndependentPanning = activeKeywords;
                PerBusVariableGain = activeNames;
                PerBusTypeVariableGain = colorEnabled;
                PerBusConfigurableFeedPoint = reasonInstance;
                SubtractiveMode = keywords;
                UseDestMuteOnPathCut = firstId;
                UseDestPreFadeMuteOnFaderOff = parentData;
                UseDestPreFadeMuteOnFaderOn = wrapperCache;
                useDestPerBusControlEnable = handlerAvailable;
                FeedPathProcessingLocation = wrapperLength;
                InitialGain0dB = optionsCache;
                InitialInState = nextKeywords;
            }

            public AssignerRegularity DestMasterRegularity
            {
                get => destMasterRegularity;
                private set => destMasterRegularity = value;
            }

            public bool PerBusIndependentPanning
            {
                get => perBusIndependentPanning;
                private set => perBusIndependentPanning = value;
            }

            public bool PerBusTypeIndependentPanning
            {
                get => perBusTypeIndependentPanning;
                private set => perBusTypeIndependentPanning = value;
            }

            public bool PerBusVariableGain
            {
                get => perBusVariableGain;
                private set => perBusVariableGain = value;
            }

            public bool PerBusTypeVariableGain
            {
                get => perBusTypeVariableGain;
                private set => perBusTypeVariableGain = value;
            }

            public bool PerBusConfigurableFeedPoint
            {
                get => perBusConfigurableFeedPoint;
                private set => perBusConfigurableFeedPoint = value;
            }

            public bool SubtractiveMode
            {
                get => subtractiveMode;
                private set => subtractiveMode = value;
            }

            public bool UseDestMuteOnPathCut
            {
                get => useDestMuteOnPathCut;
                private set => useDestMuteOnPathCut = value;
            }

            public bool UseDestPreFadeMuteOnFaderOff
            {
                get => useDestPreFadeMuteOnFaderOff;
                private set => useDestPreFadeMuteOnFaderOff = value;
            }

            public bool UseDestPreFadeMuteOnFaderOn
            {
                get => useDestPreFadeMuteOnFaderOn;
                private set => useDestPreFadeMuteOnFaderOn = value;
            }

            public bool UseDestPerBusControlEnable => useDestPerBusControlEnable;

            public AutoSection? AutoSection
            {
                get => autoSection;
                private set => autoSection = value;
            }

            public PathProcessingLocation? FeedPathProcessingLocation
            {
                get => feedPathProcessingLocation;
                private set => feedPathProcessingLocation = value;
            }

            public bool InitialGain0dB
            {
                get => initialGain0dB;
                private set => initialGain0dB = value;
            }

            public bool? InitialInState
            {
                get => initialInState;
                private set => initialInState = value;
            }
        }

        /// <summary>
        /// Holds the single feed of one destination bus type when its feed point is not configured
        /// per bus, and routes feed changes back to the owning block for that type.
        /// </summary>
        public class StoreFactory : IHasConfigurableFeed
        {
            private IReadOnlyList<BusFeedPoint> validFeedPoints;
            private AutoSection autoSection;
            private DeploymentScope busFeed;
            private readonly DirectoryContext owner;
            private readonly AssignerRegularity busRegularity;

            /// <summary>
            /// The feed is named from the bus type plus "RouteFeed"; with a processing location it
            /// is an XmlFileAttribute, otherwise a plain DeploymentScope, and this object is passed
            /// to it as the feed's configuration holder.
            /// </summary>
            public StoreFactory(DirectoryContext nameToken, AssignerRegularity reasonCount,
                BusFeedPoint syncObjectLength, BusFeedPoint[] activeKeywords, AutoSection activeNames, PathProcessingLocation? colorEnabled)
            {
                owner = nameToken;
                busRegularity = reasonCount;
                ValidFeedPoints = activeKeywords;
                AutoSection = activeNames;
                var name = reasonCount.ToString();

                BusFeed = colorEnabled != null ? new XmlFileAttribute(name + "RouteFeed", owner.Regularity, owner.Regular, 0, syncObjectLength, owner.ListAssembly, this, colorEnabled.Value) :
                    new DeploymentScope(name + "RouteFeed", owner.Regularity, owner.Regular, 0, syncObjectLength, owner.ListAssembly, this);

                // The feed's function is registered with the owner, and its
                // FeedRelativeToFaderChanged event is forwarded so all sections of this type are
                // updated.
                var feedFunction = BusFeed.PublishVector;
                owner.StoreFunction(feedFunction);

                feedFunction.FeedRelativeToFaderChanged += DetachPane;
            }

            public IReadOnlyList<BusFeedPoint> ValidFeedPoints
            {
                get => validFeedPoints;
                private set => validFeedPoints = value;
            }

            public AutoSection AutoSection
            {
                get => autoSection;
                private set => autoSection = value;
            }

            FileStorageCategory IHasConfigurableFeed.FileStorageCategory => FileStorageCategory.BusRouting;

            public DeploymentScope BusFeed
            {
                get => busFeed;
                private set => busFeed = value;
            }

            /// <summary>
            /// Called back when the feed source changes; forwards to the owner so every section of
            /// this bus type updates its feed source.
            /// </summary>
            void IHasConfigurableFeed.UpdateFeedSource()
            {
                owner.EditProcess(busRegularity);
            }

            /// <summary>
            /// Event handler that forwards FeedRelativeToFaderChanged to the owner for this bus
            /// type only.
            /// </summary>
            private void DetachPane(object sender, EventArgs e)
            {
                owner.DetachPane(busRegularity);
            }
        }
    }
}
