using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The statistics of a path collection: the count of paths in use for a path type that has no
    /// format (CollectionStatistics, null for a formatted type, whose paths are counted one by one).
    /// Written from its callers (ConsoleConfigBackingData).
    /// </summary>
    public class PathCollectionStatisticsManager
    {
        public PathCollectionStatisticsManager(PathTypeDetailsViewModel pathsType)
        {
            if (!pathsType.HasFormat)
            {
                CollectionStatistics = new PathCollectionStatisticsViewModel();
            }
        }

        /// <summary>An edited copy of the stored statistics.</summary>
        public PathCollectionStatisticsManager(PathCollectionStatisticsManager backingStatisticsManager)
        {
            if (backingStatisticsManager.CollectionStatistics != null)
            {
                CollectionStatistics = new PathCollectionStatisticsViewModel(backingStatisticsManager.CollectionStatistics);
            }
        }

        public PathCollectionStatisticsViewModel CollectionStatistics { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            if (CollectionStatistics != null)
            {
                CollectionStatistics.LoadInScope(assignerScope);
            }
        }

        public void RemoveHandlers()
        {
            if (CollectionStatistics != null)
            {
                CollectionStatistics.RemoveHandlers();
            }
        }
    }
}
