using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ConfigImportExport;
using PathData = ConfigImportExport.PathData;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The edited copy of a stored path collection (BackingDataPathCollectionViewModel): a copy of
    /// each stored path, numbered as the console numbers it and following the stored values until
    /// the screen changes them, and the paths marked for editing that Delete, Copy and Move act
    /// on. Its NumMap is the numbering the copies hold (index the regular, -1 a path not in use).
    /// Written from its callers (ConsoleConfigBackingData, ConsoleConfigurationViewModel,
    /// PathCollectionBlockViewModel).
    /// </summary>
    public class PathCollectionViewModel : UIFramework.ViewModel, IImportsPathConfigurations
    {
        private readonly BackingDataPathCollectionViewModel backingCollection;
        private readonly PathCollectionSelectorViewModel pathCollectionSelector;
        private readonly ConsoleConfigurationViewModel consoleConfiguration;
        private readonly PathCollectionViewModel sourceCollection;
        private readonly List<int> sourceNumMap;
        private bool pathInstancesVisible;
        private bool canCopy;

        public PathCollectionViewModel(BackingDataPathCollectionViewModel backingCollection,
            PathCollectionSelectorViewModel pathCollectionSelector, ConsoleConfigurationViewModel consoleConfiguration)
        {
            this.backingCollection = backingCollection;
            this.pathCollectionSelector = pathCollectionSelector;
            this.consoleConfiguration = consoleConfiguration;
            PathsType = backingCollection.PathsType;
            StatisticsManager = new PathCollectionStatisticsManager(backingCollection.StatisticsManager);
            PathsList = new List<PathInstanceViewModel>();
            ResetPathsList();
            backingCollection.NumMapChanged += OnBackingNumMapChanged;
        }

        /// <summary>
        /// A snapshot of an edited collection: the values and numbering its paths hold now (the
        /// paths are value copies, see PathInstanceViewModel).
        /// </summary>
        public PathCollectionViewModel(PathCollectionViewModel collectionToClone)
        {
            sourceCollection = collectionToClone;
            PathsType = collectionToClone.PathsType;
            StatisticsManager = new PathCollectionStatisticsManager(collectionToClone.StatisticsManager);
            PathsList = collectionToClone.PathsList.Select(path => new PathInstanceViewModel(path)).ToList();
            sourceNumMap = collectionToClone.NumMap;
        }

        public event EventHandler PathInstancesVisibleChanged;

        public PathTypeDetailsViewModel PathsType { get; private set; }

        /// <summary>The paths in regular order: PathsList[i] is regular i + 1.</summary>
        public List<PathInstanceViewModel> PathsList { get; private set; }

        public PathCollectionStatisticsManager StatisticsManager { get; private set; }

        public List<int> NumMap
        {
            get
            {
                if (sourceNumMap != null)
                {
                    return new List<int>(sourceNumMap);
                }
                var numMap = new List<int> { -1 };
                numMap.AddRange(PathsList.Select(path => path.DisplayNumber));
                return numMap;
            }
        }

        public bool PathInstancesVisible
        {
            get { return pathInstancesVisible; }
            set
            {
                if (pathInstancesVisible == value)
                {
                    return;
                }
                pathInstancesVisible = value;
                if (value && pathCollectionSelector != null)
                {
                    pathCollectionSelector.CurrentSelectedCollection = this;
                }
                OnPropertyChanged("PathInstancesVisible");
                var handler = PathInstancesVisibleChanged;
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True while some paths are marked for editing, as many paths are free to take their
        /// copies, and the copies keep the type within its paths in use.
        /// </summary>
        public bool CanCopy
        {
            get { return canCopy; }
            private set
            {
                if (canCopy == value)
                {
                    return;
                }
                canCopy = value;
                OnPropertyChanged("CanCopy");
            }
        }

        private IEnumerable<PathInstanceViewModel> PathsToEdit
        {
            get { return PathsList.Where(path => path.IsInEdit).ToList(); }
        }

        private IEnumerable<PathInstanceViewModel> FreePaths
        {
            get { return PathsList.Where(path => !path.IsDisplayable && !path.IsInEdit); }
        }

        /// <summary>Takes the stored paths and numbering afresh, dropping the edits.</summary>
        public void ResetPathsList()
        {
            foreach (var path in PathsList)
            {
                path.HasLocalPendingChanges -= OnPathHasLocalPendingChanges;
                path.ToEditChanged -= OnPathToEditChanged;
                path.RemoveHandlers();
            }

            var paths = new List<PathInstanceViewModel>(backingCollection.PathsList.Count);
            for (int i = 0; i < backingCollection.PathsList.Count; i++)
            {
                var path = new PathInstanceViewModel(backingCollection.PathsList[i], PathsType);
                path.DisplayNumber = i + 1 < backingCollection.NumMap.Count ? backingCollection.NumMap[i + 1] : -1;
                path.HasLocalPendingChanges += OnPathHasLocalPendingChanges;
                path.ToEditChanged += OnPathToEditChanged;
                paths.Add(path);
            }
            PathsList = paths;
            OnPropertyChanged("PathsList");
            UpdateCanCopy();
        }

        public void ClearPathsToEdit()
        {
            foreach (var path in PathsToEdit)
            {
                path.Edit(false);
            }
        }

        /// <summary>After an apply: the paths are no longer new, freed or marked for editing.</summary>
        public void ClearEditModeFlags()
        {
            foreach (var path in PathsList)
            {
                path.IsNew = false;
                path.WasDeleted = false;
                path.Edit(false);
            }
        }

        public void UpdateCanCopy()
        {
            int toCopy = PathsToEdit.Count();
            int inUse = PathsList.Count(path => path.IsDisplayable);
            CanCopy = toCopy > 0 && toCopy <= FreePaths.Count()
                && inUse + toCopy <= PathsType.MaximumInUsePathSlavesAllowed;
        }

        /// <summary>Frees the paths marked for editing.</summary>
        public void DeleteEditPathList()
        {
            var pathsToDelete = PathsToEdit.ToList();
            foreach (var path in pathsToDelete)
            {
                path.ConfigureForFreeing();
            }
            if (pathsToDelete.Count > 0)
            {
                OnChangesMade();
            }
        }

        /// <summary>
        /// Configures a free path like each path marked for editing, numbered after the last path in
        /// use.
        /// </summary>
        public void Copy()
        {
            UpdateCanCopy();
            if (!CanCopy)
            {
                return;
            }
            var pathsToCopy = PathsToEdit.ToList();
            var freePaths = FreePaths.ToList();
            int nextDisplayNumber = PathsList.Max(path => path.DisplayNumber) + 1;
            for (int i = 0; i < pathsToCopy.Count; i++)
            {
                var source = pathsToCopy[i];
                freePaths[i].ConfigureForUse(source.Format, source.FeedType, nextDisplayNumber++,
                    source.HasNoDsp == true, source.Name, source.BusControlAsRoutingDestEnabled);
            }
            ClearPathsToEdit();
            OnChangesMade();
        }

        /// <summary>
        /// Moves the paths marked for editing to the end of the numbering, in their order; the
        /// other paths in use close up in theirs.
        /// </summary>
        public void Move()
        {
            var pathsToMove = PathsToEdit.Where(path => path.IsDisplayable).OrderBy(path => path.DisplayNumber).ToList();
            if (pathsToMove.Count == 0)
            {
                return;
            }
            var order = PathsList.Where(path => path.IsDisplayable && !pathsToMove.Contains(path))
                .OrderBy(path => path.DisplayNumber).Concat(pathsToMove).ToList();
            for (int i = 0; i < order.Count; i++)
            {
                order[i].DisplayNumber = i + 1;
            }
            ClearPathsToEdit();
            OnChangesMade();
        }

        /// <summary>Stops following the source's numbering and statistics (a copy that is dropped).</summary>
        public void RemoveNumberingSchemeHandlers()
        {
            if (backingCollection != null)
            {
                backingCollection.NumMapChanged -= OnBackingNumMapChanged;
            }
            StatisticsManager.RemoveHandlers();
        }

        private void OnBackingNumMapChanged(object sender, EventArgs e)
        {
            for (int i = 0; i < PathsList.Count && i + 1 < backingCollection.NumMap.Count; i++)
            {
                if (!PathsList[i].HasPendingChanges)
                {
                    PathsList[i].DisplayNumber = backingCollection.NumMap[i + 1];
                }
            }
            UpdateCanCopy();
        }

        private void OnPathHasLocalPendingChanges(object sender, EventArgs e)
        {
            ((PathInstanceViewModel)sender).HasPendingChanges = true;
            OnChangesMade();
        }

        private void OnPathToEditChanged(object sender, EventArgs e)
        {
            UpdateCanCopy();
        }

        /// <summary>
        /// Configuration import (IImportsPathConfigurations): overwriting frees the paths in use
        /// first; each imported path then takes the next free path, with its format and name,
        /// numbered after the paths in use. Paths beyond the free ones are not imported.
        /// </summary>
        public void ImportPathConfigurations(List<PathData> paths, bool overwrite)
        {
            if (overwrite)
            {
                foreach (var path in PathsList.Where(path => path.IsDisplayable).ToList())
                {
                    path.ConfigureForFreeing();
                }
            }
            var freePaths = FreePaths.ToList();
            int nextDisplayNumber = PathsList.Select(path => path.DisplayNumber).DefaultIfEmpty(0).Max() + 1;
            for (int i = 0; i < paths.Count && i < freePaths.Count; i++)
            {
                freePaths[i].ConfigureForUse(paths[i].FormatIdData, null, nextDisplayNumber++, false, paths[i].Name);
            }
            OnChangesMade();
        }

        /// <summary>
        /// The DSP path legs the collection's paths in use take: each formatted path in use with
        /// DSP counts its format's components.
        /// </summary>
        public int GetUsedDspPathCount()
        {
            return PathsList.Where(path => path.IsDisplayable && path.IsFormatted && path.HasNoDsp != true)
                .Sum(path => path.Format.NumComponents);
        }

        /// <summary>
        /// The DSP path legs still free: the path type's limit of legs in use less those used.
        /// </summary>
        public int GetFreeDspPathCount()
        {
            return Math.Max(0, PathsType.MaximumInUsePathSlavesAllowed - GetUsedDspPathCount());
        }

        public DspStats GetDspCounts()
        {
            return new DspStats { FreeDspCount = GetFreeDspPathCount(), UsedDspCount = GetUsedDspPathCount() };
        }

        private void OnChangesMade()
        {
            UpdateCanCopy();
            if (consoleConfiguration != null)
            {
                consoleConfiguration.SetPathConfigPendingChanges();
            }
        }
    }
}
