/*
 * Builds a fixed collection of AssignerRegularity sets once per process and exposes membership
 * tests on them as extension methods. The readonly field initializers run first, in textual order.
 * They combine small hand-listed groups, such as the ChanSelect, ChanAFL, ChanPFL and ChanSolo
 * variants and several two-member pairs, and gate them on Options flags. The static constructor
 * then calls DisposePlugin, which derives the remaining sets from those, adding values mapped by
 * AssignerRegularityHelper.GetSlaveRegularity and filtering with IsSlaveRegularity. Options flags
 * are read only during this initialization, so the sets do not follow later flag changes. Callers
 * then ask questions such as value.CheckComponent() or ClonePath(value, other), which are mostly
 * single hash lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Options;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIConfig
{
    public static class RegistryManagerServerLayout
    {
        /// <summary>
        /// The one shared empty set. Every disabled branch below points at this instance instead of
        /// allocating a new one, so many fields alias it. Anything added to it would therefore show
        /// up in all of them at once. It must stay declared before its first use: static
        /// initializers run top to bottom, so a later declaration would still be null when read.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> nextPropStore = new HashSet<AssignerRegularity>();
        /// <summary>
        /// An empty array used as the "nothing to add or remove" operand in Concat and Except
        /// chains. It is declared above wrapperDisposed because that initializer reads it, and a
        /// field declared later would still be null at that point.
        /// </summary>
        private static readonly AssignerRegularity[] syncObjectCache = new AssignerRegularity[] { };

        /// <summary>
        /// Holds only ValueStoreCreated. DisposePlugin appends it to keywordsID to form
        /// activeOutput.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> activeManager =
            new HashSet<AssignerRegularity>
            {
                AssignerRegularity.ValueStoreCreated
            };

        /// <summary>
        /// The base list that DisposePlugin expands. It always holds the four plain channel values,
        /// and each Options flag appends its own extra members. For example, with only HasDryPaths
        /// and HasAflPflBusPaths set, it holds 4 + 4 + 2 = 10 values. Without any flag it holds the
        /// four base values.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> wrapperDisposed =
            new HashSet<AssignerRegularity>(
                new[]
                {
                    AssignerRegularity.ChanSelect,
                    AssignerRegularity.ChanAFL,
                    AssignerRegularity.ChanPFL,
                    AssignerRegularity.ChanSolo
                }
                .Concat(Options.Options.HasDryPaths
                    ? new[]
                    {
                        AssignerRegularity.ChanSelect_South,
                        AssignerRegularity.ChanAFL_South,
                        AssignerRegularity.ChanPFL_South,
                        AssignerRegularity.ChanSolo_South,
                    }
                    : syncObjectCache)
                .Concat(Options.Options.HasTalkbackPaths
                    ? new[] { AssignerRegularity.OutputMuteLed }
                    : syncObjectCache)
                .Concat(Options.Options.HasTrackBusPaths
                    ? new[] { AssignerRegularity.TrackBusMute }
                    : syncObjectCache)
                .Concat(Options.Options.HasMixMinusPaths
                    ? new[] { AssignerRegularity.MatrixMixMute }
                    : syncObjectCache)
                .Concat(Options.Options.HasSoloBussesAndChans
                    ? new[] { AssignerRegularity.CueLevel }
                    : syncObjectCache)
                .Concat(Options.Options.HasMatrices
                    ? new[] { AssignerRegularity.MatrixPostRelevantSrc }
                    : syncObjectCache)
                .Concat(Options.Options.HasAflPflBusPaths
                    ? new[]
                    {
                        AssignerRegularity.AuxAfl,
                        AssignerRegularity.DimMute
                    }
                    : syncObjectCache)
                .Concat(Options.Options.HasTonePaths
                    ? new[] { AssignerRegularity.MapObjectSelect }
                    : syncObjectCache)
                .Concat(Options.Options.HasIdentPaths
                    ? new[] { AssignerRegularity.PropertyGridStore }
                    : syncObjectCache)
        );

        /// <summary>
        /// Holds only ValueStoreCreated. DisposePlugin removes it from activeOutput to build
        /// pathID.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> firstName =
            new HashSet<AssignerRegularity>
        {
            AssignerRegularity.ValueStoreCreated
        };

        /// <summary>
        /// Candidate list for soloKeys. DisposePlugin intersects it with wrapperDisposed, so a
        /// member only counts if its Options flag also added it there.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> filterInitialized =
            new HashSet<AssignerRegularity>
        {
            AssignerRegularity.ChanSelect,
            AssignerRegularity.ChanAFL,
            AssignerRegularity.ChanPFL,
            AssignerRegularity.ChanSolo,
            AssignerRegularity.OutputMuteLed,
            AssignerRegularity.CueLevel,
            AssignerRegularity.TrackBusMute,
            AssignerRegularity.MatrixMixMute
        };

        /// <summary>
        /// Candidate list for muteKeys, intersected with wrapperDisposed in DisposePlugin. The
        /// _South members survive only with HasDryPaths, and MatrixPostRelevantSrc only with
        /// HasMatrices.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> timerInstance =
            new HashSet<AssignerRegularity>
            {
                AssignerRegularity.ChanSelect_South,
                AssignerRegularity.ChanAFL_South,
                AssignerRegularity.ChanPFL_South,
                AssignerRegularity.ChanSolo_South,
                AssignerRegularity.MatrixPostRelevantSrc
            };

        /// <summary>
        /// The four ChanSelect variants. ReduceConfig tests against the full list, while
        /// outputLength keeps the subset allowed by SearchCondition.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> firstKeywords =
            new HashSet<AssignerRegularity>
            {
                AssignerRegularity.ChanSelect,
                AssignerRegularity.ChanSelect_Led,
                AssignerRegularity.ChanSelect_South,
                AssignerRegularity.ChanSelect_North,
            };

        /// <summary>
        /// Keeps the ChanSelect variants that pass SearchCondition. With HasDryPaths set, all four
        /// stay. Otherwise only those for which AssignerRegularityHelper.IsDry returns false stay.
        /// This set seeds most of the combined sets below.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> outputLength = new HashSet<AssignerRegularity>(
            firstKeywords
                .Where(SearchCondition));

        /// <summary>
        /// The four ChanAFL variants. lastUri is the subset filtered by PrintDevice.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> handlerDisposed =
            new HashSet<AssignerRegularity>
        {
            AssignerRegularity.ChanAFL,
            AssignerRegularity.ChanAFL_Led,
            AssignerRegularity.ChanAFL_South,
            AssignerRegularity.ChanAFL_North,
        };

        /// <summary>
        /// The ChanAFL variants that pass PrintDevice, using the same HasDryPaths/IsDry rule as
        /// outputLength.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> lastUri = new HashSet<AssignerRegularity>(
            handlerDisposed
                .Where(PrintDevice));

        /// <summary>
        /// The four ChanPFL variants. nextLock is the subset filtered by QuoteComponent.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> idHandle =
            new HashSet<AssignerRegularity>
        {
            AssignerRegularity.ChanPFL,
            AssignerRegularity.ChanPFL_Led,
            AssignerRegularity.ChanPFL_South,
            AssignerRegularity.ChanPFL_North,
        };

        /// <summary>
        /// The ChanPFL variants that pass QuoteComponent, using the same dry rule as outputLength.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> nextLock = new HashSet<AssignerRegularity>(
            idHandle
                .Where(QuoteComponent));

        /// <summary>
        /// The four ChanSolo variants. syncObjectAvailable is the subset filtered by
        /// RemoveEmulator.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> line =
            new HashSet<AssignerRegularity>
        {
            AssignerRegularity.ChanSolo,
            AssignerRegularity.ChanSolo_Led,
            AssignerRegularity.ChanSolo_South,
            AssignerRegularity.ChanSolo_North,
        };

        /// <summary>
        /// The ChanSolo variants that pass RemoveEmulator, using the same dry rule as outputLength.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> syncObjectAvailable = new HashSet<AssignerRegularity>(
            line
                .Where(RemoveEmulator));

        /// <summary>
        /// The OutputMuteLed pair. SplitFile tests against it no matter what the Options flags are
        /// set to.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> queryInstance =
            new HashSet<AssignerRegularity>
            {
                AssignerRegularity.OutputMuteLed,
                AssignerRegularity.OutputMuteLed_Led
            };

        /// <summary>
        /// This is the same instance as queryInstance when HasTalkbackPaths is set, and the shared
        /// empty set otherwise. It is not a copy in either case. The same choose-or-empty pattern
        /// repeats for namesInstance, querySet, valuesID, sessionEnabled, syncObjectCollection and
        /// keywordsMap below.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> userDataToken =
            Options.Options.HasTalkbackPaths
                ? queryInstance
                : nextPropStore;

        private static readonly HashSet<AssignerRegularity> lastReason =
            new HashSet<AssignerRegularity>
        {
            AssignerRegularity.MapObjectSelect,
            AssignerRegularity.MapObjectSelect_Proxy
        };

        /// <summary>
        /// Either the MapObjectSelect pair or the empty set, depending on HasTonePaths.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> namesInstance =
            Options.Options.HasTonePaths
                ? lastReason
                : nextPropStore;

        private static readonly HashSet<AssignerRegularity> lastWrapper =
            new HashSet<AssignerRegularity>
        {
            AssignerRegularity.PropertyGridStore,
            AssignerRegularity.PropertyGridStore_Proxy
        };

        /// <summary>
        /// Either the PropertyGridStore pair or the empty set, depending on HasIdentPaths.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> querySet =
            Options.Options.HasIdentPaths
                ? lastWrapper
                : nextPropStore;

        private static readonly HashSet<AssignerRegularity> urlMap =
            new HashSet<AssignerRegularity>
        {
            AssignerRegularity.TrackBusMute,
            AssignerRegularity.TrackBusMute_Led
        };

        /// <summary>
        /// Either the TrackBusMute pair or the empty set, depending on HasTrackBusPaths.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> valuesID =
            Options.Options.HasTrackBusPaths
                ? urlMap
                : nextPropStore;

        private static readonly HashSet<AssignerRegularity> parentSyncObject =
            new HashSet<AssignerRegularity>
        {
            AssignerRegularity.MatrixMixMute,
            AssignerRegularity.MatrixMixMute_Led
        };

        /// <summary>
        /// Either the MatrixMixMute pair or the empty set, depending on HasMixMinusPaths.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> sessionEnabled =
            Options.Options.HasMixMinusPaths
                ? parentSyncObject
                : nextPropStore;

        /// <summary>
        /// A second single-member ValueStoreCreated set. It is concatenated into several sets below
        /// and tested directly by ListStub.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> colorLength =
            new HashSet<AssignerRegularity>
        {
            AssignerRegularity.ValueStoreCreated
        };

        private static readonly HashSet<AssignerRegularity> lockHeader =
            new HashSet<AssignerRegularity>
        {
            AssignerRegularity.MatrixPostRelevantSrc,
            AssignerRegularity.MatrixStereoSrc
        };

        /// <summary>
        /// Either the matrix pair from lockHeader or the empty set, depending on HasMatrices.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> syncObjectCollection =
            Options.Options.HasMatrices
                ? lockHeader
                : nextPropStore;

        private static readonly HashSet<AssignerRegularity> idCollection =
            new HashSet<AssignerRegularity>
        {
            AssignerRegularity.CueLevel,
            AssignerRegularity.CueLevel_Proxy
        };

        /// <summary>
        /// Either the CueLevel pair or the empty set, depending on HasSoloBussesAndChans. It is
        /// copied into keywordsPosition, variableDisposed, syncObjectList and activeFont.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> keywordsMap =
            Options.Options.HasSoloBussesAndChans
                ? idCollection
                : nextPropStore;

        /// <summary>
        /// Filtered ChanSelect and ChanPFL values plus userDataToken. ClonePath returns membership
        /// here when its second argument is a ChanAFL variant.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> filterAvailable =
            new HashSet<AssignerRegularity>(
                outputLength
                    .Concat(nextLock)
                    .Concat(userDataToken));

        /// <summary>
        /// Filtered ChanSelect plus ChanPFL values. ClonePath uses it for ChanPFL second arguments.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> managerToken =
            new HashSet<AssignerRegularity>(
                outputLength
                    .Concat(nextLock));

        /// <summary>
        /// The AFL-family members join only on the live family.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> propStoreCache =
            new HashSet<AssignerRegularity>(
                outputLength
                    .Concat(nextLock)
                    .Concat(Options.Options.IsLiveFamily
                        ? lastUri
                        : nextPropStore));

        /// <summary>
        /// Gets a fresh copy of select plus PFL only when HasTrackBusPaths is set, otherwise the
        /// empty set. ClonePath uses it for TrackBusMute second arguments.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> messageMap =
            Options.Options.HasTrackBusPaths
                ? new HashSet<AssignerRegularity>(
                    outputLength
                        .Concat(nextLock))
                : nextPropStore;

        /// <summary>
        /// Same contents as messageMap but gated on HasMixMinusPaths. ClonePath uses it for
        /// MatrixMixMute second arguments.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> containerCollection =
            Options.Options.HasMixMinusPaths
                ? new HashSet<AssignerRegularity>(
                    outputLength
                        .Concat(nextLock))
                : nextPropStore;

        /// <summary>
        /// Because containerCollection either contains all of outputLength or is empty, this
        /// intersection equals outputLength with HasMixMinusPaths and is empty without it.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> valuesCache =
            new HashSet<AssignerRegularity>(
                containerCollection
                    .Intersect(outputLength));

        /// <summary>
        /// Joins the filtered channel families, the flag-gated pairs and ValueStoreCreated, then
        /// keeps only the values for which AddMethod reports they are not slave values.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> sessionInitialized =
            new HashSet<AssignerRegularity>(
                outputLength
                    .Concat(nextLock)
                    .Concat(lastUri)
                    .Concat(syncObjectAvailable)
                    .Concat(valuesID)
                    .Concat(sessionEnabled)
                    .Concat(userDataToken)
                    .Concat(syncObjectCollection)
                    .Concat(colorLength)
                    .Where(AddMethod));

        /// <summary>
        /// Built like sessionInitialized, except that ValueStoreCreated is joined only when
        /// HasNestedVcas is set. The result is then filtered through GenerateEmulator.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> cancelToken =
            new HashSet<AssignerRegularity>(
                outputLength
                    .Concat(nextLock)
                    .Concat(lastUri)
                    .Concat(syncObjectAvailable)
                    .Concat(valuesID)
                    .Concat(sessionEnabled)
                    .Concat(userDataToken)
                    .Concat(syncObjectCollection)
                    .Concat(Options.Options.HasNestedVcas
                        ? colorLength
                        : nextPropStore)
                    .Where(GenerateEmulator));

        /// <summary>
        /// Filtered ChanSelect and ChanSolo values, with slave values removed by EnableResource.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> activeNames =
            new HashSet<AssignerRegularity>(
                outputLength
                .Concat(syncObjectAvailable)
                .Where(EnableResource));

        /// <summary>
        /// Always holds the filtered ChanSelect values and ValueStoreCreated. On the live family it
        /// also adds the PFL, AFL, Solo, TrackBus and MixMinus sets, which all fall away otherwise.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> wrapperPosition =
            new HashSet<AssignerRegularity>(
                outputLength
                .Concat(colorLength)
                .Concat(
                    Options.Options.IsLiveFamily
                        ? nextLock
                            .Concat(lastUri)
                            .Concat(syncObjectAvailable)
                            .Concat(valuesID)
                            .Concat(sessionEnabled)
                        : nextPropStore));

        /// <summary>
        /// A separate copy of outputLength. DisposePlugin subtracts it from pathID and then re-adds
        /// it when building several sets.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> outputSet =
            new HashSet<AssignerRegularity>(
                outputLength
            );

        /// <summary>
        /// A copy of userDataToken on the live family and the empty set otherwise. DisposePlugin
        /// subtracts it when building parentCategory.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> captionInstance =
            Options.Options.IsLiveFamily
                ? new HashSet<AssignerRegularity>(
                    userDataToken
                )
                : nextPropStore;

        private static readonly HashSet<AssignerRegularity> childLine =
            new HashSet<AssignerRegularity>(
                outputLength
            );

        private static readonly HashSet<AssignerRegularity> keywordsPosition =
            new HashSet<AssignerRegularity>(
                keywordsMap
            );

        /// <summary>
        /// A copy of the filtered ChanAFL values only when HasTalkbackInject is set. InsertXmlFile
        /// tests against it.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> firstSession =
            Options.Options.HasTalkbackInject
                ? new HashSet<AssignerRegularity>(
                    lastUri
                )
                : nextPropStore;

        private static readonly HashSet<AssignerRegularity> variableDisposed =
            new HashSet<AssignerRegularity>(
                keywordsMap
            );

        private static readonly HashSet<AssignerRegularity> syncObjectList =
            new HashSet<AssignerRegularity>(
                keywordsMap
            );

        /// <summary>
        /// Select plus PFL values only with HasPathAutoMix. ShowQueue tests against it.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> keywordsSet =
            Options.Options.HasPathAutoMix
                ? new HashSet<AssignerRegularity>(
                    outputLength
                        .Concat(nextLock)
                )
                : nextPropStore;

        /// <summary>
        /// Always holds userDataToken. On the broadcast family it also adds the select and PFL
        /// values.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> currentName =
            new HashSet<AssignerRegularity>(
                userDataToken
                    .Concat(
                        Options.Options.IsBroadcastFamily
                            ? new HashSet<AssignerRegularity>(
                                outputLength
                                    .Concat(nextLock)
                            )
                            : nextPropStore));

        /// <summary>
        /// This is the same instance as nextLock on the broadcast family, not a copy. Otherwise it
        /// is the empty set.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> parentColor =
            Options.Options.IsBroadcastFamily
                ? nextLock
                : nextPropStore;

        /// <summary>
        /// These sets are assigned only inside DisposePlugin. They stay null until the static
        /// constructor runs, and since C# runs that constructor before any member of the class is
        /// used, callers always see them filled.
        /// </summary>
        private static HashSet<AssignerRegularity> rootTimer;
        private static HashSet<AssignerRegularity> keywordsID;
        private static HashSet<AssignerRegularity> activeOutput;
        private static HashSet<AssignerRegularity> previousKeywords;
        private static HashSet<AssignerRegularity> pathID;
        private static HashSet<AssignerRegularity> filterMap;
        private static HashSet<AssignerRegularity> containerLength;
        private static HashSet<AssignerRegularity> containerInstance;
        private static HashSet<AssignerRegularity> childSession;
        private static HashSet<AssignerRegularity> windowHandle;
        private static HashSet<AssignerRegularity> @lock;
        private static HashSet<AssignerRegularity> sessionHeader;
        private static HashSet<AssignerRegularity> parentCategory;
        private static HashSet<AssignerRegularity> variableInitialized;
        private static HashSet<AssignerRegularity> categoryHeader;
        private static HashSet<AssignerRegularity> addressInitialized;
        private static HashSet<AssignerRegularity> nodeLength;
        private static HashSet<AssignerRegularity> captionCount;
        private static HashSet<AssignerRegularity> syncObjectToken;
        private static HashSet<AssignerRegularity> urlList;
        private static HashSet<AssignerRegularity> handlerCount;
        private static HashSet<AssignerRegularity> rootSession;
        private static HashSet<AssignerRegularity> parentLock;
        private static HashSet<AssignerRegularity> dataDisposed;
        private static HashSet<AssignerRegularity> colorCollection;
        private static HashSet<AssignerRegularity> parentFilter;
        private static HashSet<AssignerRegularity> nameLength;
        private static HashSet<AssignerRegularity> outputEnabled;
        private static HashSet<AssignerRegularity> managerInitialized;
        private static HashSet<AssignerRegularity> currentColor;
        private static HashSet<AssignerRegularity> activeFont;
        private static HashSet<AssignerRegularity> namesID;
        private static HashSet<AssignerRegularity> propStore;
        private static HashSet<AssignerRegularity> handlerLength;
        private static HashSet<AssignerRegularity> pathCollection;
        private static HashSet<AssignerRegularity> currentLock;
        private static HashSet<AssignerRegularity> urlInstance;
        private static HashSet<AssignerRegularity> currentPath;
        private static HashSet<AssignerRegularity> activeName;
        private static HashSet<AssignerRegularity> parentQuery;
        private static HashSet<AssignerRegularity> containerCache;
        private static HashSet<AssignerRegularity> queryDisposed;
        private static HashSet<AssignerRegularity> activeWindow;
        private static HashSet<AssignerRegularity> messageInitialized;

        /// <summary>
        /// Runs once, after every readonly initializer above, so DisposePlugin can read all of
        /// those sets. If anything in DisposePlugin throws, the runtime reports a
        /// TypeInitializationException on every later use of this class.
        /// </summary>
        static RegistryManagerServerLayout()
        {
            DisposePlugin();
        }

        /// <summary>
        /// Builds the remaining sets in dependency order, so each statement may only read sets
        /// assigned above it or in a field initializer. Moving an assignment earlier than its
        /// sources would read a null field and throw.
        /// </summary>
        private static void DisposePlugin()
        {
            // Maps each base value through AssignerRegularityHelper.GetSlaveRegularity and drops
            // any result equal to Unknown. rootTimer therefore holds only real mapped values.
            rootTimer = new HashSet<AssignerRegularity>(
                wrapperDisposed.Select(CloseControl)
                    .Where(OrderResource)
            );

            // The base values together with their mapped values. The HashSet collapses any value
            // that appears in both.
            keywordsID = new HashSet<AssignerRegularity>(
                wrapperDisposed
                    .Concat(rootTimer)
            );

            // Adds ValueStoreCreated to get the widest set in this class. parentLock,
            // messageInitialized, previousKeywords and pathID are all derived from it.
            activeOutput = new HashSet<AssignerRegularity>(
                keywordsID
                    .Concat(activeManager)
            );

            // Removes the MapObjectSelect and PropertyGridStore pairs in every configuration. On
            // the broadcast family it also removes the OutputMuteLed pair, and otherwise the empty
            // array removes nothing.
            previousKeywords = new HashSet<AssignerRegularity>(
                activeOutput
                    .Except(new[]
                    {
                        AssignerRegularity.MapObjectSelect,
                        AssignerRegularity.MapObjectSelect_Proxy,
                        AssignerRegularity.PropertyGridStore,
                        AssignerRegularity.PropertyGridStore_Proxy,
                    })
                    .Except(Options.Options.IsBroadcastFamily
                        ? new[]
                        {
                            AssignerRegularity.OutputMuteLed,
                            AssignerRegularity.OutputMuteLed_Led,
                        }
                        : syncObjectCache)
            );

            // activeOutput without ValueStoreCreated. nodeLength, containerCache and
            // containerInstance are built from it.
            pathID = new HashSet<AssignerRegularity>(
                activeOutput
                    .Except(firstName)
            );

            // Keeps the solo candidates that the Options flags actually enabled. For example,
            // without HasTalkbackPaths, OutputMuteLed is missing from wrapperDisposed and drops
            // out here.
            var soloKeys = filterInitialized
                .Intersect(wrapperDisposed)
                .ToArray();
            // This variable refers to the same array as soloKeys; no copy is made.
            var soloKeysInput = soloKeys;

            // Each enabled key plus its GetSlaveRegularity result. Unlike rootTimer, no Unknown
            // filter is applied, so whatever the helper returns is added.
            filterMap = new HashSet<AssignerRegularity>(
                soloKeys
                .Concat(soloKeysInput
                    .Select(TestDockingPane)));

            // Keeps the _South and matrix candidates that the Options flags enabled. With neither
            // HasDryPaths nor HasMatrices, the array is empty.
            var muteKeys = timerInstance
                .Intersect(wrapperDisposed)
                .ToArray();

            var muteKeysInput = muteKeys;

            // Each enabled mute key plus its mapped value. Like filterMap, it has no Unknown
            // filter.
            containerLength = new HashSet<AssignerRegularity>(
                muteKeys
                .Concat(muteKeysInput
                    .Select(PublishLine)));

            // Only with HasDeactivatablePathDsp: the values in pathID that DetachComponent does
            // not treat as slave values.
            containerInstance = Options.Options.HasDeactivatablePathDsp
                ? new HashSet<AssignerRegularity>(
                    pathID
                        .Where(DetachComponent)
                )
                : nextPropStore; // empty

            // childSession and @lock have identical contents but are separate instances. Changing
            // one does not affect the other.
            childSession = new HashSet<AssignerRegularity>(
                filterMap
                    .Concat(syncObjectCollection)
            );

            windowHandle = new HashSet<AssignerRegularity>(
                filterMap);

            @lock = new HashSet<AssignerRegularity>(
                filterMap
                    .Concat(syncObjectCollection));

            // filterMap together with the matrix pair on the live family, and the empty set
            // otherwise.
            sessionHeader = Options.Options.IsLiveFamily
                ? new HashSet<AssignerRegularity>(filterMap
                    .Concat(syncObjectCollection))
                : nextPropStore;

            // A copy of filterMap on the broadcast family. nodeLength is the live-family
            // counterpart, and captionCount joins the two.
            addressInitialized = Options.Options.IsBroadcastFamily
                ? new HashSet<AssignerRegularity>(filterMap)
                : nextPropStore;

            nodeLength = Options.Options.IsLiveFamily
                ? new HashSet<AssignerRegularity>(pathID)
                : nextPropStore;

            // When neither family flag is set, both operands are the shared empty set, so this set
            // is empty.
            captionCount = new HashSet<AssignerRegularity>(
                addressInitialized
                .Concat(
                    nodeLength));

            // pathID without the filtered ChanSelect values and without captionInstance.
            // variableInitialized and syncObjectToken then add outputSet back, so those two differ
            // from this set only by the select values.
            parentCategory = new HashSet<AssignerRegularity>(
                pathID
                    .Except(outputSet)
                    .Except(captionInstance));

            variableInitialized = new HashSet<AssignerRegularity>(
                parentCategory
                .Concat(outputSet));

            categoryHeader = new HashSet<AssignerRegularity>(
                outputSet);

            syncObjectToken = new HashSet<AssignerRegularity>(
                outputSet
                .Concat(parentCategory));

            // syncObjectToken plus captionInstance. On the live family this adds the OutputMuteLed
            // pair back whenever HasTalkbackPaths is set.
            urlList = new HashSet<AssignerRegularity>(
                syncObjectToken
                .Concat(captionInstance));

            // The solo and mute groups, minus the CueLevel, AuxAfl and DimMute values and their
            // paired variants, plus ValueStoreCreated. The Except runs before the final Concat, so
            // ValueStoreCreated is never removed.
            rootSession = new HashSet<AssignerRegularity>(
                filterMap
                    .Concat(containerLength)
                    .Except(
                        new[] {
                        AssignerRegularity.CueLevel,
                        AssignerRegularity.CueLevel_Proxy,
                        AssignerRegularity.AuxAfl,
                        AssignerRegularity.AuxAfl_Led,
                        AssignerRegularity.DimMute,
                        AssignerRegularity.DimMute_Led
                        })
                    .Concat(colorLength));

            // A copy of activeOutput. The branch below hands this same instance to exactly one of
            // dataDisposed or colorCollection.
            parentLock = new HashSet<AssignerRegularity>(
                activeOutput
            );

            // With HasMuteSafe, ToggleAssembly is true for every activeOutput member and
            // DeployProject is always false. Without it, the two are swapped.
            if(Options.Options.HasMuteSafe)
            {
                dataDisposed = parentLock;
                colorCollection = nextPropStore;
            }
            else
            {
                dataDisposed = nextPropStore;
                colorCollection = parentLock;
            }

            // Union over the five sets that ClonePath can return from. Because all of them draw on
            // outputLength and nextLock, the result is at least select plus PFL.
            parentFilter = new HashSet<AssignerRegularity>(
                filterAvailable
                    .Union(managerToken)
                    .Union(propStoreCache)
                    .Union(messageMap)
                    .Union(containerCollection)
            );

            // The filtered ChanSelect values only with HasChannelPathInputReorder. nameLength is
            // the non-slave subset of it.
            outputEnabled = Options.Options.HasChannelPathInputReorder
                ? new HashSet<AssignerRegularity>(outputLength)
                : nextPropStore;

            nameLength = new HashSet<AssignerRegularity>(outputEnabled
                .Where(ProcessProject)
                );

            // Same select values but gated on HasFormatAwareInputTrim. DeleteView tests against
            // it.
            managerInitialized = Options.Options.HasFormatAwareInputTrim
                ? new HashSet<AssignerRegularity>(outputLength)
                : nextPropStore;

            // childLine, which always equals outputLength, plus captionInstance. DetachAction
            // tests against it.
            currentColor = new HashSet<AssignerRegularity>(
                childLine
                    .Concat(captionInstance)
            );

            activeFont = new HashSet<AssignerRegularity>(
                keywordsMap
            );

            namesID = new HashSet<AssignerRegularity>(
                pathID);

            // This is the same instance as pathID on the broadcast family, not a copy. Otherwise
            // it is the empty set.
            containerCache = Options.Options.IsBroadcastFamily
                ? pathID
                : nextPropStore;

            // A lazy LINQ query that is enumerated once, by the HashSet constructor on the next
            // statement. It joins the select, AFL, PFL and Solo values, the TrackBus and MixMinus
            // pairs and ValueStoreCreated, then drops slave values.
            var pf80 =
                outputLength
                .Concat(lastUri)
                .Concat(nextLock)
                .Concat(syncObjectAvailable)
                .Concat(valuesID)
                .Concat(sessionEnabled)
                .Concat(colorLength)
                    .Where(ToggleDirectory);

            handlerCount = new HashSet<AssignerRegularity>(
                pf80);

            // The same families as pf80 but without the select values and ValueStoreCreated. After
            // slave filtering it becomes propStore, which ClonePath and several sets below are
            // intersected with.
            var pf80Diff =
                lastUri
                .Concat(nextLock)
                .Concat(syncObjectAvailable)
                .Concat(valuesID)
                .Concat(sessionEnabled);

            // Exposed publicly as PublishSymbol and tested by ToggleEmulator. ClonePath requires
            // its second argument to be in here.
            propStore = new HashSet<AssignerRegularity>
                (pf80Diff
                .Where(ConnectControl)
                );

            // On the live family this is the AFL and PFL values in propStore; otherwise only the
            // AFL values in propStore. currentLock is built from the same expression as a separate
            // instance.
            handlerLength = new HashSet<AssignerRegularity>
                (lastUri.Concat(Options.Options.IsLiveFamily ? nextLock : nextPropStore)
                .Intersect(propStore)
                );

            currentLock = new HashSet<AssignerRegularity>
                (lastUri.Concat(Options.Options.IsLiveFamily ? nextLock : nextPropStore)
                .Intersect(propStore)
                );

            // Member access binds tighter than ?:, so on the live family this copies all of
            // propStore. Otherwise it holds only lastUri intersected with propStore.
            currentPath = new HashSet<AssignerRegularity>
                (Options.Options.IsLiveFamily
                ? propStore
                : lastUri
                .Intersect(propStore)
                );

            // The MixMinus and TrackBus pairs that survived in propStore. urlInstance repeats this
            // expression as a separate instance.
            pathCollection = new HashSet<AssignerRegularity>
                (sessionEnabled
                .Concat(valuesID)
                .Intersect(propStore)
                );

            urlInstance = new HashSet<AssignerRegularity>
                (sessionEnabled
                .Concat(valuesID)
                .Intersect(propStore)
                );

            // The same intersection as pathCollection, but only on the broadcast family. It is
            // empty otherwise.
            activeName = Options.Options.IsBroadcastFamily
                ? new HashSet<AssignerRegularity>(valuesID
                    .Concat(sessionEnabled)
                    .Intersect(propStore))
                : nextPropStore;

            // The AFL values, plus the PFL and Solo values on the live family, kept only where
            // they are also in propStore.
            parentQuery = new HashSet<AssignerRegularity>
                (lastUri
                .Concat(Options.Options.IsLiveFamily ?
                nextLock.Concat(syncObjectAvailable)
                : nextPropStore
                )
                .Intersect(propStore)
                );

            // Combines the solo and mute groups with the talkback, cue, matrix and
            // ValueStoreCreated sets. Each of these sets is empty unless its flag enabled it.
            queryDisposed =
                new HashSet<AssignerRegularity>
                    (filterMap
                    .Concat(containerLength)
                    .Concat(userDataToken)
                    .Concat(keywordsMap)
                    .Concat(syncObjectCollection)
                    .Concat(colorLength)
                    );

            // A copy of filterMap on the broadcast family. ToggleCondition tests against it.
            activeWindow =
                new HashSet<AssignerRegularity>
                    (Options.Options.IsBroadcastFamily ? filterMap : nextPropStore);

            // A separate copy of activeOutput. DisposeAssembly tests against it.
            messageInitialized =
                new HashSet<AssignerRegularity>
                    (activeOutput);
        }

        /// <summary>
        /// Admits every value when HasDryPaths is set. Otherwise it admits only values that the
        /// helper's IsDry reports false for. PrintDevice, QuoteComponent and RemoveEmulator apply
        /// the same rule to the AFL, PFL and Solo groups. The parameter shadows the nextPropStore
        /// field, so inside these predicates the name refers to the argument.
        /// </summary>
        private static bool SearchCondition(AssignerRegularity nextPropStore)
        {
            return Options.Options.HasDryPaths || !PRIRORA.NetworkTypes.AssignerRegularityHelper.IsDry(nextPropStore);
        }

        private static bool PrintDevice(AssignerRegularity nextPropStore)
        {
            return Options.Options.HasDryPaths || !PRIRORA.NetworkTypes.AssignerRegularityHelper.IsDry(nextPropStore);
        }

        private static bool QuoteComponent(AssignerRegularity nextPropStore)
        {
            return Options.Options.HasDryPaths || !PRIRORA.NetworkTypes.AssignerRegularityHelper.IsDry(nextPropStore);
        }

        private static bool RemoveEmulator(AssignerRegularity nextPropStore)
        {
            return Options.Options.HasDryPaths || !PRIRORA.NetworkTypes.AssignerRegularityHelper.IsDry(nextPropStore);
        }

        /// <summary>
        /// Keeps values that AssignerRegularityHelper.IsSlaveRegularity rejects. GenerateEmulator,
        /// EnableResource, DetachComponent, ProcessProject, ToggleDirectory and ConnectControl all
        /// have the same body.
        /// </summary>
        private static bool AddMethod(AssignerRegularity nextPropStore)
        {
            return !PRIRORA.NetworkTypes.AssignerRegularityHelper.IsSlaveRegularity(nextPropStore);
        }

        private static bool GenerateEmulator(AssignerRegularity nextPropStore)
        {
            return !PRIRORA.NetworkTypes.AssignerRegularityHelper.IsSlaveRegularity(nextPropStore);
        }

        private static bool EnableResource(AssignerRegularity nextPropStore)
        {
            return !PRIRORA.NetworkTypes.AssignerRegularityHelper.IsSlaveRegularity(nextPropStore);
        }

        /// <summary>
        /// Maps a value through GetSlaveRegularity. rootTimer is the only place that then drops
        /// Unknown results via OrderResource.
        /// </summary>
        private static AssignerRegularity CloseControl(AssignerRegularity nextPropStore)
        {
            return PRIRORA.NetworkTypes.AssignerRegularityHelper.GetSlaveRegularity(nextPropStore);
        }

        /// <summary>
        /// Returns false only for AssignerRegularity.Unknown.
        /// </summary>
        private static bool OrderResource(AssignerRegularity nextPropStore)
        {
            return !(nextPropStore == AssignerRegularity.Unknown);
        }

        /// <summary>
        /// Used for filterMap; the same mapping as CloseControl.
        /// </summary>
        private static AssignerRegularity TestDockingPane(AssignerRegularity nextPropStore)
        {
            return PRIRORA.NetworkTypes.AssignerRegularityHelper.GetSlaveRegularity(nextPropStore);
        }

        /// <summary>
        /// Used for containerLength; the same mapping as CloseControl.
        /// </summary>
        private static AssignerRegularity PublishLine(AssignerRegularity nextPropStore)
        {
            return PRIRORA.NetworkTypes.AssignerRegularityHelper.GetSlaveRegularity(nextPropStore);
        }

        private static bool DetachComponent(AssignerRegularity nextPropStore)
        {
            return !PRIRORA.NetworkTypes.AssignerRegularityHelper.IsSlaveRegularity(nextPropStore);
        }

        private static bool ProcessProject(AssignerRegularity nextPropStore)
        {
            return !PRIRORA.NetworkTypes.AssignerRegularityHelper.IsSlaveRegularity(nextPropStore);
        }

        private static bool ToggleDirectory(AssignerRegularity nextPropStore)
        {
            return !PRIRORA.NetworkTypes.AssignerRegularityHelper.IsSlaveRegularity(nextPropStore);
        }

        private static bool ConnectControl(AssignerRegularity nextPropStore)
        {
            return !PRIRORA.NetworkTypes.AssignerRegularityHelper.IsSlaveRegularity(nextPropStore);
        }

        /// <summary>
        /// These four properties hand out the internal HashSet instances typed as IEnumerable, not
        /// copies.
        /// </summary>
        public static IEnumerable<AssignerRegularity> AllocateView => activeOutput;

        public static IEnumerable<AssignerRegularity> ShowAssistant => previousKeywords;

        public static IEnumerable<AssignerRegularity> JoinCondition => keywordsID;

        public static IEnumerable<AssignerRegularity> PublishSymbol => propStore;

        /// <summary>
        /// Goes through the IEnumerable property JoinCondition, so this uses LINQ's Contains. That
        /// call passes through to the HashSet's own Contains because the HashSet is an ICollection.
        /// </summary>
        public static bool FreeImage(this AssignerRegularity nextPropStore) { return JoinCondition.Contains(nextPropStore); }

        /// <summary>
        /// true for any activeOutput member other than ValueStoreCreated.
        /// </summary>
        public static bool CheckComponent(this AssignerRegularity nextPropStore) { return pathID.Contains(nextPropStore); }

        public static bool InsertLine(this AssignerRegularity nextPropStore) { return activeOutput.Contains(nextPropStore); }

        /// <summary>
        /// Always false unless HasDeactivatablePathDsp was set during initialization.
        /// </summary>
        public static bool SortAddin(this AssignerRegularity nextPropStore) { return containerInstance.Contains(nextPropStore); }

        public static bool InsertServer(this AssignerRegularity nextPropStore) { return outputSet.Contains(nextPropStore); }

        public static bool SelectDrive(this AssignerRegularity nextPropStore) { return captionInstance.Contains(nextPropStore); }

        public static bool TogglePath(this AssignerRegularity nextPropStore) { return childLine.Contains(nextPropStore); }

        public static bool DisposeTreeNode(this AssignerRegularity nextPropStore) { return keywordsPosition.Contains(nextPropStore); }

        public static bool DetachAction(this AssignerRegularity nextPropStore) { return currentColor.Contains(nextPropStore); }

        public static bool UnregisterServer(this AssignerRegularity nextPropStore) { return activeFont.Contains(nextPropStore); }

        public static bool CleanImage(this AssignerRegularity nextPropStore) { return namesID.Contains(nextPropStore); }

        public static bool InsertDialog(this AssignerRegularity nextPropStore) { return childSession.Contains(nextPropStore); }

        public static bool UpdateServer(this AssignerRegularity nextPropStore) { return windowHandle.Contains(nextPropStore); }

        public static bool FormatDevice(this AssignerRegularity nextPropStore) { return @lock.Contains(nextPropStore); }

        public static bool SearchDockingPane(this AssignerRegularity nextPropStore) { return sessionHeader.Contains(nextPropStore); }

        public static bool NavigateSelection(this AssignerRegularity nextPropStore) { return addressInitialized.Contains(nextPropStore); }

        public static bool ExtractFunction(this AssignerRegularity nextPropStore) { return nodeLength.Contains(nextPropStore); }

        public static bool DetachDevice(this AssignerRegularity nextPropStore) { return captionCount.Contains(nextPropStore); }

        public static bool SortDrive(this AssignerRegularity nextPropStore) { return parentCategory.Contains(nextPropStore); }

        public static bool LoadGroup(this AssignerRegularity nextPropStore) { return variableInitialized.Contains(nextPropStore); }

        public static bool ClonePartition(this AssignerRegularity nextPropStore) { return categoryHeader.Contains(nextPropStore); }

        public static bool EditAspect(this AssignerRegularity nextPropStore) { return syncObjectToken.Contains(nextPropStore); }

        public static bool SelectSymbol(this AssignerRegularity nextPropStore) { return urlList.Contains(nextPropStore); }

        public static bool OpenProcess(this AssignerRegularity nextPropStore) { return handlerCount.Contains(nextPropStore); }

        public static bool ReducePartition(this AssignerRegularity nextPropStore) { return rootSession.Contains(nextPropStore); }

        public static bool SplitBuilder(this AssignerRegularity nextPropStore) { return wrapperPosition.Contains(nextPropStore); }

        public static bool DisconnectQueue(this AssignerRegularity nextPropStore) { return parentLock.Contains(nextPropStore); }

        /// <summary>
        /// Exactly one of ToggleAssembly and DeployProject can be true for a given value, according
        /// to HasMuteSafe. Both are false for values outside activeOutput.
        /// </summary>
        public static bool ToggleAssembly(this AssignerRegularity nextPropStore) { return dataDisposed.Contains(nextPropStore); }

        public static bool DeployProject(this AssignerRegularity nextPropStore) { return colorCollection.Contains(nextPropStore); }

        public static bool InsertXmlFile(this AssignerRegularity nextPropStore) { return firstSession.Contains(nextPropStore); }

        /// <summary>
        /// Unlike its neighbours, this is a direct equality test with no set and no Options gate.
        /// </summary>
        public static bool UncheckMemory(this AssignerRegularity nextPropStore) { return nextPropStore == AssignerRegularity.CueLevel; }

        public static bool ReduceBuilder(this AssignerRegularity nextPropStore) { return variableDisposed.Contains(nextPropStore); }

        public static bool DeleteNetwork(this AssignerRegularity nextPropStore) { return syncObjectList.Contains(nextPropStore); }

        public static bool ShowQueue(this AssignerRegularity nextPropStore) { return keywordsSet.Contains(nextPropStore); }

        public static bool SaveBitmap(this AssignerRegularity nextPropStore) { return currentName.Contains(nextPropStore); }

        /// <summary>
        /// true for any value in the union built in DisposePlugin, so a value in any single
        /// ClonePath target set also passes here.
        /// </summary>
        public static bool ClearDirectory(this AssignerRegularity nextPropStore) { return parentFilter.Contains(nextPropStore); }

        public static bool PrintProject(this AssignerRegularity nextPropStore) { return nameLength.Contains(nextPropStore); }

        public static bool ResolveOptions(this AssignerRegularity nextPropStore) { return outputEnabled.Contains(nextPropStore); }

        public static bool DeleteView(this AssignerRegularity nextPropStore) { return managerInitialized.Contains(nextPropStore); }

        public static bool OpenStore(this AssignerRegularity nextPropStore) { return containerCache.Contains(nextPropStore); }

        public static bool CleanStub(this AssignerRegularity nextPropStore) { return queryDisposed.Contains(nextPropStore); }

        public static bool ToggleCondition(this AssignerRegularity nextPropStore) { return activeWindow.Contains(nextPropStore); }

        public static bool DisposeAssembly(this AssignerRegularity nextPropStore) { return messageInitialized.Contains(nextPropStore); }

        public static bool IncreasePath(this AssignerRegularity nextPropStore) { return parentColor.Contains(nextPropStore); }

        public static bool ReduceConfig(this AssignerRegularity nextPropStore) { return firstKeywords.Contains(nextPropStore); }

        public static bool IncreaseAssistant(this AssignerRegularity nextPropStore) { return handlerDisposed.Contains(nextPropStore); }

        public static bool ReplaceContext(this AssignerRegularity nextPropStore) { return idHandle.Contains(nextPropStore); }

        public static bool JoinActivator(this AssignerRegularity nextPropStore) { return line.Contains(nextPropStore); }

        public static bool EditToolbox(this AssignerRegularity nextPropStore) { return urlMap.Contains(nextPropStore); }

        public static bool DeleteXmlFile(this AssignerRegularity nextPropStore) { return parentSyncObject.Contains(nextPropStore); }

        public static bool SplitFile(this AssignerRegularity nextPropStore) { return queryInstance.Contains(nextPropStore); }

        public static bool ToggleReference(this AssignerRegularity nextPropStore) { return lastReason.Contains(nextPropStore); }

        public static bool HideServer(this AssignerRegularity nextPropStore) { return lastWrapper.Contains(nextPropStore); }

        public static bool ListStub(this AssignerRegularity nextPropStore) { return colorLength.Contains(nextPropStore); }

        public static bool RebuildLine(this AssignerRegularity nextPropStore) { return lockHeader.Contains(nextPropStore); }

        public static bool RebuildAssistant(this AssignerRegularity nextPropStore) { return idCollection.Contains(nextPropStore); }

        public static bool OpenAspect(this AssignerRegularity nextPropStore) { return filterAvailable.Contains(nextPropStore); }

        public static bool EditDisk(this AssignerRegularity nextPropStore) { return managerToken.Contains(nextPropStore); }

        public static bool InsertPlugin(this AssignerRegularity nextPropStore) { return propStoreCache.Contains(nextPropStore); }

        public static bool RegisterComponent(this AssignerRegularity nextPropStore) { return messageMap.Contains(nextPropStore); }

        public static bool QuotePane(this AssignerRegularity nextPropStore) { return containerCollection.Contains(nextPropStore); }

        /// <summary>
        /// true for the filtered select values only when HasMixMinusPaths is set.
        /// </summary>
        public static bool ResolveCommand(this AssignerRegularity nextPropStore) { return valuesCache.Contains(nextPropStore); }

        public static bool IncreaseBuilder(this AssignerRegularity nextPropStore) { return sessionInitialized.Contains(nextPropStore); }

        public static bool CloseSolution(this AssignerRegularity nextPropStore) { return cancelToken.Contains(nextPropStore); }

        public static bool DisposeStore(this AssignerRegularity nextPropStore) { return activeNames.Contains(nextPropStore); }

        public static bool ToggleEmulator(this AssignerRegularity nextPropStore) { return propStore.Contains(nextPropStore); }

        public static bool ExtractQueue(this AssignerRegularity nextPropStore) { return handlerLength.Contains(nextPropStore); }

        public static bool UpdateStream(this AssignerRegularity nextPropStore) { return pathCollection.Contains(nextPropStore); }

        public static bool RemovePlugin(this AssignerRegularity nextPropStore) { return currentLock.Contains(nextPropStore); }

        public static bool AllocatePane(this AssignerRegularity nextPropStore) { return urlInstance.Contains(nextPropStore); }

        public static bool DeployControl(this AssignerRegularity nextPropStore) { return currentPath.Contains(nextPropStore); }

        public static bool ViewIcon(this AssignerRegularity nextPropStore) { return activeName.Contains(nextPropStore); }

        public static bool GenerateMemory(this AssignerRegularity nextPropStore) { return parentQuery.Contains(nextPropStore); }

        /// <summary>
        /// Answers a paired question: may nextPropStore go with syncObjectCache? Both parameters
        /// shadow the static fields of the same names, so here they are the arguments. The second
        /// argument must be in propStore and then picks a target set by its group: ChanAFL goes to
        /// filterAvailable, ChanPFL to managerToken, ChanSolo to propStoreCache, MatrixMixMute to
        /// containerCollection and TrackBusMute to messageMap. For example, if ChanPFL is in
        /// propStore, ClonePath(x, ChanPFL) equals x.EditDisk().
        /// </summary>
        public static bool ClonePath(this AssignerRegularity nextPropStore, AssignerRegularity syncObjectCache)
        {
            // This gate fails for ChanSelect values and ValueStoreCreated, because they are not in
            // propStore. They always yield false.
            if (ToggleEmulator(syncObjectCache))
            {
                // The five group sets share no members, so at most one branch matches and the
                // order of the tests does not change the result.
                if (IncreaseAssistant(syncObjectCache))
                {
                    return OpenAspect(nextPropStore);
                }
                else if (ReplaceContext(syncObjectCache))
                {
                    return EditDisk(nextPropStore);
                }
                else if (JoinActivator(syncObjectCache))
                {
                    return InsertPlugin(nextPropStore);
                }
                else if (DeleteXmlFile(syncObjectCache))
                {
                    return QuotePane(nextPropStore);
                }
                else if (EditToolbox(syncObjectCache))
                {
                    return RegisterComponent(nextPropStore);
                }
            }

            // Reached when the second argument is outside propStore or in none of the five groups.
            return false;
        }
    }
}
