using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The paths in use of a path type that has no format (VCAs, OSC control paths), which the
    /// console counts by number alone: the stored statistics show the count of their control
    /// (ControlName, built in the console configuration's scope) and request a new one; an edited
    /// copy holds the count the user sets. Written from its callers (ConsoleConfigBackingData,
    /// PathCollectionStatisticsManager).
    /// </summary>
    public class PathCollectionStatisticsViewModel : UIFramework.ViewModel
    {
        private readonly IntAssignerControlViewModel numPathsControl;
        private readonly PathCollectionStatisticsViewModel backingStatistics;
        private int totalInstancesCounter;

        public PathCollectionStatisticsViewModel()
        {
            AddChildren(numPathsControl = new IntAssignerControlViewModel(0));
            numPathsControl.IntValueChanged += OnNumPathsDisplayChanged;
        }

        /// <summary>An edited copy: starts at the stored count and follows it.</summary>
        public PathCollectionStatisticsViewModel(PathCollectionStatisticsViewModel backingStatistics)
        {
            this.backingStatistics = backingStatistics;
            ControlName = backingStatistics.ControlName;
            TotalInstancesCounter = backingStatistics.TotalInstancesCounter;
            backingStatistics.TotalInstancesCounterChanged += OnBackingCounterChanged;
        }

        public event EventHandler TotalInstancesCounterChanged;

        public string ControlName { get; set; }

        public int TotalInstancesCounter
        {
            get { return totalInstancesCounter; }
            set
            {
                if (totalInstancesCounter == value)
                {
                    return;
                }
                totalInstancesCounter = value;
                OnPropertyChanged("TotalInstancesCounter");
                var handler = TotalInstancesCounterChanged;
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Asks the console for this many paths in use; the count follows its answer.</summary>
        public void RequestSetNumberOfPathsUsed(int numberOfPaths)
        {
            numPathsControl.RequestSetValue(numberOfPaths);
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            if (numPathsControl != null && ControlName != null)
            {
                numPathsControl.BuildAssignerControl(assignerScope, ControlName);
            }
        }

        /// <summary>Stops following the stored count (an edited copy that is dropped).</summary>
        public void RemoveHandlers()
        {
            if (backingStatistics != null)
            {
                backingStatistics.TotalInstancesCounterChanged -= OnBackingCounterChanged;
            }
        }

        private void OnNumPathsDisplayChanged(object sender, IntValueEventArgs e)
        {
            TotalInstancesCounter = e.IntValue;
        }

        private void OnBackingCounterChanged(object sender, EventArgs e)
        {
            TotalInstancesCounter = backingStatistics.TotalInstancesCounter;
        }
    }
}
