/*
 * Builds an editor for console path configuration on top of ConsoleConfigBackingData. The
 * constructor clones the backing data's path pools and path collections, groups the collections
 * into blocks by path type name, and wires event handlers before the first refresh.
 * RefreshFromBackingData reloads usage statistics, path lists and the numbering scheme, then
 * clears the pending-changes flag. Apply writes edited collections, matrices and the numbering
 * scheme back. When editing and interop mode are both off, a change to either one triggers a
 * refresh, unless the applying-or-refreshing flag was set beforehand, in which case that flag is
 * cleared instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.ConfigImportExport;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    using Options = global::Options.Options;

    /// <summary>
    /// Child view models are registered through AddChildren. Some children exist only when an
    /// Options flag is set, so Matrices stays null when Options.HasMatrices is false.
    /// </summary>
    public class ConsoleConfigurationViewModel : ContainerViewModel,
        ILoadsInAssignerScope,
        IMakesInitialAssignments,
        IManagesPathConfigurations
    {
        /// <summary>
        /// Used only by Apply, to log whether a user-requested change altered the path
        /// configuration.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("ConsoleConfigurationViewModel", SourceLevels.Information);

        private readonly ConsoleConfigBackingData consoleConfigBackingData;
        /// <summary>
        /// Set by SetPathConfigPendingChanges and cleared by ResetPendingChanges. HasPendingChanges
        /// combines it with the numbering view model's own flag.
        /// </summary>
        private bool consoleConfigPendingChanges;
        private bool isEditable;
        private bool isInteropModeActive;
        private List<PathPoolViewModel> allPathPools;
        private readonly PathCollectionSelectorViewModel pathCollectionSelector;
        private readonly MatricesViewModel matrices;
        private ObservableCollection<PathPoolViewModel> displayedPathPools;
        private readonly RangeEnabledObservableCollection<PathCollectionBlockViewModel> pathCollectionsBlocks;
        private readonly PathNumberingViewModel pathNumberingConfig;
        private readonly FormatsPagingViewModel formatsPaging;
        private Dictionary<PathTypeName, PathCollectionViewModel> pathCollections
                    = new Dictionary<PathTypeName, PathCollectionViewModel>();
        /// <summary>
        /// A one-shot flag: the editable and interop handlers clear it and skip the refresh they
        /// would otherwise do.
        /// </summary>
        private bool currentlyApplyingOrRefreshing;
        private readonly ApplyProgress consoleApplySyncProgress = new ApplyProgress();
        /// <summary>
        /// Holds the single collection whose path instances are visible, or null when none is.
        /// </summary>
        private PathCollectionViewModel previousSelection;
        /// <summary>
        /// Assigned only in the live family, where it points at the Full pool's statistics;
        /// otherwise it stays null.
        /// </summary>
        private PathPoolUsageStatisticsViewModel totalDspUsageStats;
        public event EventHandler ConsoleConfigChanged;
        public event EventHandler IsEditableChanged;
        public event EventHandler IsInInteropModeChanged;
        public event EventHandler TotalDspUsageChanged;

        /// <summary>
        /// Order matters here. The selector and backing data must exist before pools and
        /// collections are cloned, and blocks must exist before CreatePathCollections sorts
        /// collections into them. Collections must exist before the first refresh and before
        /// visibility handlers are attached. pathTypeDetailsVmCreator may be null and is only
        /// passed on to the backing data.
        /// </summary>
        public ConsoleConfigurationViewModel(ICreatesPathTypeDetailsViewModel pathTypeDetailsVmCreator = null)
        {
            AddChildren(pathCollectionSelector = new PathCollectionSelectorViewModel(), // Must be before PathPoolSet or settings won't apply properly.
                        consoleConfigBackingData = new ConsoleConfigBackingData(ApplySyncProgress, pathTypeDetailsVmCreator),
                        pathNumberingConfig = new PathNumberingViewModel());

            AddChildren(formatsPaging = new FormatsPagingViewModel(FormatUtilities.FormatNamesList.ToArray(), FormatUtilities.PathFormatsPageSize));
            if (Options.HasMatrices)
            {
                // Created only with matrix support. InitFromBackingData and
                // SetupPathInstancesVisibleHandling read it later under the same flag.
                AddChildren(matrices = new MatricesViewModel(PathCollectionSelectorViewModel, consoleConfigBackingData.Matrices, this));
            }
            pathCollectionsBlocks = new RangeEnabledObservableCollection<PathCollectionBlockViewModel>();
            // The AllPathPools setter also builds DisplayedPathPools, so this one assignment fills
            // both lists.
            AddChildren(AllPathPools = consoleConfigBackingData.ClonePathPools());

            // Must follow the pool assignment, because it searches AllPathPools for the Full pool
            // and throws if it is absent in the live family.
            SetupDspUsageStats();

            foreach (var pathPool in AllPathPools)
            {
                // A change in engaged paths in any pool makes the currently selected collection
                // re-evaluate whether copying is possible.
                pathPool.PathsUsageStatisticsViewModel.NumOfEngagedInUsePathsChanged += OnNumOfEngagedInUsePathsChanged;
            }
            IsEditableChanged += HandleIsEditableChanged;
            if (Options.SupportsInteropMode)
            {
                IsInInteropModeChanged += HandleIsInInteropModeChanged;
            }

            if (Options.CanUseAlternativeInputChannelPathNumbering)
            {
                PathNumberingConfig.HasPendingChangesChanged += OnPathNumberingPendingChangesChanged;
            }

            CreatePathCollectionsBlocks();
            CreatePathCollections();
            RefreshFromBackingData();
            SetupPathInstancesVisibleHandling();
        }
        /// <summary>
        /// Setting the list rebuilds DisplayedPathPools as a new collection. It keeps, in
        /// AllPathPools order, only the pools whose names appear in the live or broadcast display
        /// list.
        /// </summary>
        public List<PathPoolViewModel> AllPathPools
        {
            get { return allPathPools; }
            private set
            {
                allPathPools = value;
                var globalPathPoolsToDisplayByProductFamily = Options.IsLiveFamily
                    ? ConsoleConfigurationUtils.LiveDisplayedPathPools
                    : ConsoleConfigurationUtils.BroadcastDisplayedPathPools;
                DisplayedPathPools = new ObservableCollection<PathPoolViewModel>();
                foreach (var pool in allPathPools.Where(pool => globalPathPoolsToDisplayByProductFamily.Contains(pool.Name)))
                {
                    DisplayedPathPools.Add(pool);
                }
            }
        }

        public PathCollectionSelectorViewModel PathCollectionSelectorViewModel
        {
            get { return pathCollectionSelector; }
        }

        public MatricesViewModel Matrices
        {
            get { return matrices; }
        }

        public ObservableCollection<PathPoolViewModel> DisplayedPathPools
        {
            get { return displayedPathPools; }
            private set { displayedPathPools = value; }
        }

        public RangeEnabledObservableCollection<PathCollectionBlockViewModel> PathCollectionsBlocks
        {
            get { return pathCollectionsBlocks; }
        }

        public PathNumberingViewModel PathNumberingConfig
        {
            get { return pathNumberingConfig; }
        }

        public FormatsPagingViewModel FormatsPaging
        {
            get { return formatsPaging; }
        }

        /// <summary>
        /// True if path edits were marked pending or the numbering scheme reports pending changes.
        /// The numbering flag's changes are forwarded as a HasPendingChanges notification only when
        /// alternative input channel numbering is supported.
        /// </summary>
        public bool HasPendingChanges
        {
            get { return consoleConfigPendingChanges || PathNumberingConfig.HasPendingChanges; }
        }

        /// <summary>
        /// Raises the HasPendingChanges notification even when the flag was already true. Only
        /// ResetPendingChanges, run after apply or refresh, clears it.
        /// </summary>
        public void SetPathConfigPendingChanges()
        {
            consoleConfigPendingChanges = true;
            OnPropertyChanged("HasPendingChanges");
        }

        /// <summary>
        /// IsEditableChanged is raised before the property notification, so HandleIsEditableChanged
        /// may refresh and clear edit lists before bindings see the new value.
        /// </summary>
        public bool IsEditable
        {
            get { return isEditable; }
            set
            {
                if (isEditable != value)
                {
                    isEditable = value;
                    OnIsEditableChanged();
                    OnPropertyChanged("IsEditable");
                }
            }
        }

        /// <summary>
        /// Follows the same order as IsEditable: the handler runs first, then the property
        /// notification.
        /// </summary>
        public bool IsInInteropMode
        {
            get { return isInteropModeActive; }
            set
            {
                if (value != isInteropModeActive)
                {
                    isInteropModeActive = value;
                    OnIsInInteropModeChanged();
                    OnPropertyChanged("IsInInteropMode");
                }
            }
        }

        /// <summary>
        /// Plain flag with no notification. Setting it to true before switching editing or interop
        /// mode off makes the matching handler clear it instead of calling RefreshFromBackingData.
        /// </summary>
        public bool IsCurrentlyApplyingOrRefreshing
        {
            get { return currentlyApplyingOrRefreshing; }
            set { currentlyApplyingOrRefreshing = value; }
        }

        public ApplyProgress ApplySyncProgress
        {
            get { return consoleApplySyncProgress; }
        }

        public PathPoolUsageStatisticsViewModel TotalDspUsageStats
        {
            get { return totalDspUsageStats; }
            private set { totalDspUsageStats = value; }
        }

        protected virtual void OnConsoleConfigChanged()
        {
            var handler = ConsoleConfigChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void OnIsEditableChanged()
        {
            var handler = IsEditableChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void OnIsInInteropModeChanged()
        {
            var handler = IsInInteropModeChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void OnPathNumberingPendingChangesChanged(object sender, System.EventArgs eventArgs)
        {
            OnPropertyChanged("HasPendingChanges");
        }

        /// <summary>
        /// Acts only when the selection is a PathCollectionViewModel; no selection, or another
        /// kind, is ignored.
        /// </summary>
        private void OnNumOfEngagedInUsePathsChanged(object sender, System.EventArgs eventArgs)
        {
            var pathCollectionViewModel = PathCollectionSelectorViewModel.CurrentSelectedCollection as PathCollectionViewModel;
            if (pathCollectionViewModel == null)
            {
                return;
            }
            pathCollectionViewModel.UpdateCanCopy();
        }

        /// <summary>
        /// Acts only when both editing and interop mode are off. Example: IsEditable goes from true
        /// to false with no apply in progress, so the view reloads from backing data and every
        /// collection's edit lists are cleared. If IsCurrentlyApplyingOrRefreshing was true, the
        /// flag is cleared and the refresh is skipped, but edit lists are still cleared.
        /// </summary>
        private void HandleIsEditableChanged(object sender, System.EventArgs eventArgs)
        {
            if (IsEditable || IsInInteropMode)
            {
                return;
            }

            if (IsCurrentlyApplyingOrRefreshing)
            {
                IsCurrentlyApplyingOrRefreshing = false;
            }
            else
            {
                // refresh from client gmem if we're not entering configuration mode and we're not saving settings
                RefreshFromBackingData();
            }

            foreach (var collection in pathCollections)
            {
                collection.Value.ClearPathsToEdit();
            }
        }

        /// <summary>
        /// Unlike the editable handler, this one returns right after clearing the applying flag and
        /// never clears edit lists.
        /// </summary>
        private void HandleIsInInteropModeChanged(object sender, System.EventArgs eventArgs)
        {
            if (IsEditable || IsInInteropMode)
            {
                return;
            }
            if (IsCurrentlyApplyingOrRefreshing)
            {
                IsCurrentlyApplyingOrRefreshing = false;
                return;
            }

            // refresh from client gmem; need in case we are enabling both interop and config pages
            RefreshFromBackingData();
        }

        /// <summary>
        /// Relays the Full pool's statistics changes as TotalDspUsageChanged with this view model
        /// as sender.
        /// </summary>
        private void OnDspUsageStatsChanged(object sender, System.EventArgs eventArgs)
        {
            if (TotalDspUsageChanged != null) TotalDspUsageChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs in this order: pool statistics, then path lists and matrices, then the numbering
        /// scheme from its assigner value, then the pending-changes reset, which raises
        /// HasPendingChanges.
        /// </summary>
        public void RefreshFromBackingData()
        {
            RefreshPathPoolsUsageStatistics();

            // Sets state of console config pages.
            InitFromBackingData();

            PathNumberingConfig.ResetFromAssignerValue();
            ResetPendingChanges();
        }

        public void RefreshPathPoolsUsageStatistics()
        {
            foreach (var pool in AllPathPools)
            {
                // Each pool is refreshed from the backing pool with the same name.
                pool.RefreshUsageStatistics(consoleConfigBackingData.GetPathPool(pool.Name));
            }
        }

        /// <summary>
        /// Reloads every block's collection path lists, then re-initialises matrices when they are
        /// supported.
        /// </summary>
        public void InitFromBackingData()
        {
            foreach (var pathCollectionsBlock in PathCollectionsBlocks)
            {
                pathCollectionsBlock.RefreshCollectionsPathLists();
            }

            if (Options.HasMatrices)
            {
                // Matrices depends on PathCollections, so we create/initialize it after all the other pathCollections.
                Matrices.InitPathCollection(pathCollections[PathTypeName.MatrixOutputs]);
                Matrices.InitFromGlobalMemberBackingData(consoleConfigBackingData.Matrices);
            }
        }

        /// <summary>
        /// Creates one block per entry in the live or broadcast map, keyed by block name and
        /// holding that entry's path types. All blocks share FormatsPaging, and any previous
        /// contents of PathCollectionsBlocks are replaced.
        /// </summary>
        private void CreatePathCollectionsBlocks()
        {
            var blockNamesToPathTypesMap = Options.IsLiveFamily
                ? ConsoleConfigurationUtils.LivePathTypesToCollectionBlockMap
                 : ConsoleConfigurationUtils.BroadcastPathTypesToCollectionBlockMap;

            var pathCollectionsBlocksToAdd = new List<PathCollectionBlockViewModel>();
            foreach (var blockNameToPathTypePair in blockNamesToPathTypesMap)
            {
                pathCollectionsBlocksToAdd.Add(new PathCollectionBlockViewModel(FormatsPaging, blockNameToPathTypePair.Key, blockNameToPathTypePair.Value));
            }

            PathCollectionsBlocks.ClearAndAddRange(pathCollectionsBlocksToAdd);
            AddChildren(PathCollectionsBlocks);
        }

        /// <summary>
        /// Replaces the empty dictionary with clones keyed by path type name, then gives each block
        /// the collections whose type is in its PathTypeNames. A collection whose type matches no
        /// block joins none, and one that matches several blocks joins each of them.
        /// </summary>
        private void CreatePathCollections()
        {
            pathCollections = consoleConfigBackingData.ClonePathCollections(PathCollectionSelectorViewModel, this);
            AddChildren(pathCollections.Values);

            foreach (var pathCollectionsBlock in PathCollectionsBlocks)
            {
                // The lambda captures this local, so each block filters against its own
                // PathTypeNames.
                var block = pathCollectionsBlock;
                block.AddPathCollections(pathCollections.Values.Where(collection =>
                    block.PathTypeNames.Contains(collection.PathsType.TypeName)));
            }
        }

        /// <summary>
        /// Every cloned collection is subscribed; with matrices, the matrix output collection held
        /// by Matrices is subscribed as well.
        /// </summary>
        private void SetupPathInstancesVisibleHandling()
        {
            // Set up PathInstancesVisible Property Changed handling.
            foreach (var collection in pathCollections.Values)
            {
                collection.PathInstancesVisibleChanged += OnPathInstancesVisibleChanged;
            }

            if (Options.HasMatrices)
            {
                Matrices.MatrixOutputPathCollectionViewModel.PathInstancesVisibleChanged += OnPathInstancesVisibleChanged;
            }
        }

        private void OnPathInstancesVisibleChanged(object sender, System.EventArgs eventArgs)
        {
            // Senders that are not a PathCollectionViewModel are ignored.
            var changedCollection = sender as PathCollectionViewModel;

            if (changedCollection != null)
            {
                SetPathInstancesVisibility(changedCollection);
            }
        }

        /// <summary>
        /// Keeps at most one collection visible. Example: A is visible and B becomes visible, so A
        /// is set to false and previousSelection becomes B. If A's change event fires during that
        /// assignment, it sets previousSelection to null first, and the next line still stores B.
        /// Hiding the tracked collection sets it to null; hiding any other collection changes
        /// nothing.
        /// </summary>
        private void SetPathInstancesVisibility(PathCollectionViewModel changedCollection)
        {
            if (changedCollection.PathInstancesVisible)
            {
                // Only one pathCollectionGroup can have PathInstancesVisible true at any time
                if (!ReferenceEquals(previousSelection, changedCollection)
                                    && previousSelection != null)
                {
                    previousSelection.PathInstancesVisible = false;
                }

                previousSelection = changedCollection;
            }
            else if (ReferenceEquals(changedCollection, previousSelection))
            {
                previousSelection = null;
            }
        }

        /// <summary>
        /// If the collections, matrices or numbering changed, only the pending flag is reset. If
        /// nothing changed, the view reloads from backing data, which discards local edits. The log
        /// line says "changed" only for path configuration changes, so a numbering-only change logs
        /// "just reset".
        /// </summary>
        public void Apply()
        {
            var pathConfigurationChanged = consoleConfigBackingData.ApplyUpdates(pathCollections, Matrices);
            // This call must be done after any changes output path lists
            var pathNumberingConfigChanged = PathNumberingConfig.ApplyLocalNumberingSchemeValue();
            if (pathConfigurationChanged || pathNumberingConfigChanged)
            {
                // We changed logic, refresh isn't needed.
                ResetPendingChanges();
            }
            else
            {
                RefreshFromBackingData();
            }

            TraceSource.TraceEvent(TraceEventType.Information, 0,
                "User requested console configuration change; the console configuration was {0}",
                pathConfigurationChanged ? "changed" : "just reset");
        }

        private void ResetPendingChanges()
        {
            consoleConfigPendingChanges = false;
            OnPropertyChanged("HasPendingChanges");
        }

        /// <summary>
        /// Delete, Move and Copy all act only on a PathCollectionViewModel selection and do nothing
        /// otherwise.
        /// </summary>
        public void Delete()
        {
            var pathCollectionViewModel = PathCollectionSelectorViewModel.CurrentSelectedCollection as PathCollectionViewModel;
            if (pathCollectionViewModel == null)
            {
                return;
            }
            UpdateUI(pathCollectionViewModel.DeleteEditPathList, false);
        }

        public void Move()
        {
            var pathCollectionViewModel = PathCollectionSelectorViewModel.CurrentSelectedCollection as PathCollectionViewModel;
            if (pathCollectionViewModel == null)
            {
                return;
            }
            pathCollectionViewModel.Move();
        }

        public void Copy()
        {
            var pathCollectionViewModel = PathCollectionSelectorViewModel.CurrentSelectedCollection as PathCollectionViewModel;
            if (pathCollectionViewModel == null)
            {
                return;
            }
            pathCollectionViewModel.Copy();
        }

        /// <summary>
        /// Builds the numbering scheme control first, then loads the backing data, then all scoped
        /// children.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            /* intentionally not being controlled with vm/control enable
             * to make cache save/load less complicated */
            assignerScope.BuildAssignerControl(PathNumberingConfig, "PathNumberingSchemeControl");

            consoleConfigBackingData.Load(assignerScope);
            LoadAllScopedChildren(assignerScope);
        }

        /// <summary>
        /// Assigns the per-console control group to the function group through the GroupManager
        /// singleton, then refreshes pool statistics.
        /// </summary>
        public void MakeInitialAssignments()
        {
            Singleton<GroupManager>.Instance.Assign(
                new PRIRORA.NetworkTypes.ControlGroupId("ConsoleConfigurationControls", PRIRORA.NetworkTypes.AssignerRegularity.PerConsole, 0, 0),
                new PRIRORA.NetworkTypes.FunctionGroupId("ConsoleConfigurationFunctions", PRIRORA.NetworkTypes.AssignerRegularity.PerConsole, 0, 0));

            RefreshPathPoolsUsageStatistics();
        }

        /// <summary>
        /// Returns the key of the first entry in PathTypeRegularityByName whose value equals the
        /// given regularity.
        /// </summary>
        private PathTypeName? GetPathTypeForRegularity(PRIRORA.NetworkTypes.AssignerRegularity assignerRegularity)
        {
            var block =
                ConsoleConfigurationUtils.PathTypeRegularityByName.FirstOrDefault(
                    kvp => kvp.Value == assignerRegularity);
            if (block.Equals((object)null))
            {
                return null;
            }

            return block.Key;
        }

        /// <summary>
        /// Live family only. It adopts the Full pool's statistics as the total and relays their
        /// max-available and engaged-in-use changes through TotalDspUsageChanged. It throws
        /// InvalidOperationException when no Full pool exists.
        /// </summary>
        private void SetupDspUsageStats()
        {
            if (Options.IsLiveFamily)
            {
                var fullPoolViewModel = AllPathPools.FirstOrDefault(pathPool => pathPool.Name == ConsoleConfigurationUtils.PathPoolName.Full);
                if (fullPoolViewModel != null)
                {
                    TotalDspUsageStats = fullPoolViewModel.PathsUsageStatisticsViewModel;
                }
                else
                {
                    throw new InvalidOperationException("SetupDspUsageStats: Invalid path pool name!");
                }
                TotalDspUsageStats.MaxAvailableDspPathsChanged += OnDspUsageStatsChanged;
                TotalDspUsageStats.NumOfEngagedInUsePathsChanged += OnDspUsageStatsChanged;
            }
        }

        /// <summary>
        /// Maps the regularity to a path type and takes the first pool that contains that type. It
        /// subscribes the handler to that pool's engaged-path changes, to TotalDspUsageChanged and
        /// to the collection's maximum-slaves change, then calls it once so the caller sees the
        /// current state. Throws ArgumentException if no type or pool matches.
        /// </summary>
        void IManagesPathConfigurations.AddDspUsageChangedEventHandler(
            PRIRORA.NetworkTypes.AssignerRegularity regularity, EventHandler handler)
        {
            var pathType = GetPathTypeForRegularity(regularity);
            if (pathType != null)
            {
                var pathPool = AllPathPools.FirstOrDefault(poolEntry => poolEntry.BelongingPathTypesByName.Contains((PathTypeName)pathType));
                if (pathPool != null)
                {
                    pathPool.PathsUsageStatisticsViewModel.NumOfEngagedInUsePathsChanged += handler;
                    TotalDspUsageChanged += handler;
                    pathCollections[(PathTypeName) pathType].PathsType.MaximumPathSlavesAllowedChanged += handler;

                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }

                    return;
                }
            }
            throw new ArgumentException("regularity");
        }

        /// <summary>
        /// Import goes to the editable clones. The result is null when no collection has this
        /// regularity.
        /// </summary>
        IImportsPathConfigurations IManagesPathConfigurations.GetImportConfiguratorForRegularity(PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            return pathCollections.Values.FirstOrDefault(collection => collection.PathsType.Regularity == regularity);
        }

        /// <summary>
        /// Export reads the backing data's collections, not the clones edited in this view; the
        /// result is null when none matches.
        /// </summary>
        IExportsPathConfigurations IManagesPathConfigurations.GetExportConfiguratorForRegularity(PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            return consoleConfigBackingData.PathCollections.Values.FirstOrDefault(collection => collection.PathsType.Regularity == regularity);
        }
    }
}
