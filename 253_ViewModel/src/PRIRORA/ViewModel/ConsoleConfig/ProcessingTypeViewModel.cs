/*
 * Holds one processing type's name and its path-usage figures. An instance built by the first
 * constructor owns four integer assigner controls, which ConnectToServer loads from a scope when
 * HasStatistics is true. An instance built by the second constructor has no controls of its own.
 * Instead it creates a UsageStatisticsViewModel and subscribes to the backing instance's four
 * controls, copying each new value into the matching statistic. RefreshUsageStatistics pulls all
 * four current values from a backing instance at once.
 */
using System;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    public class ProcessingTypeViewModel : UIFramework.ViewModel
    {
        #region Private Variables

        private ProcessingTypeName _name;
        private bool _hasStatistics;
        private UsageStatisticsViewModel _pathsUsageStatisticsViewModel;
        /// <summary>
        /// These four controls are created only by the first constructor; on a copy they stay null,
        /// and the backing instance's controls are used instead.
        /// </summary>
        private IntAssignerControlViewModel _channelDspMaxPaths;
        private IntAssignerControlViewModel _channelDspNumPaths;
        private IntAssignerControlViewModel _channelInUseMaxPaths;
        private IntAssignerControlViewModel _channelInUseNumPaths;

        #endregion

        #region Public Properties

        public ProcessingTypeName Name
        {
            get { return _name; }
            set 
            { 
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool HasStatistics
        {
            get { return _hasStatistics; }
            set { _hasStatistics = value; }
        }

        public UsageStatisticsViewModel PathsUsageStatisticsViewModel
        {
            get { return _pathsUsageStatisticsViewModel; }
            set { _pathsUsageStatisticsViewModel = value; }
        }

        public IntAssignerControlViewModel MaxAvailableDspPaths
        {
            get { return _channelDspMaxPaths; }
            private set { _channelDspMaxPaths = value; }
        }

        public IntAssignerControlViewModel NumOfEngagedDspPaths
        {
            get { return _channelDspNumPaths; }
            private set { _channelDspNumPaths = value; }
        }

        public IntAssignerControlViewModel MaxAvailableInUsePaths
        {
            get { return _channelInUseMaxPaths; }
            private set { _channelInUseMaxPaths = value; }
        }

        public IntAssignerControlViewModel NumOfEngagedInUsePaths
        {
            get { return _channelInUseNumPaths; }
            private set { _channelInUseNumPaths = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Backing form: PathsUsageStatisticsViewModel is left unset here, so only copies carry
        /// statistics.
        /// </summary>
        public ProcessingTypeViewModel(ProcessingTypeName name, bool hasStatistics = true)
        {
            Name = name;
            HasStatistics = hasStatistics;

            MaxAvailableDspPaths = new IntAssignerControlViewModel();
            NumOfEngagedDspPaths = new IntAssignerControlViewModel();
            MaxAvailableInUsePaths = new IntAssignerControlViewModel();
            NumOfEngagedInUsePaths = new IntAssignerControlViewModel();
        }

        /// <summary>
        /// Copy form: the statistics label comes from the backing instance's name. Each
        /// subscription makes that backing control hold a reference to this copy while the handler
        /// is attached.
        /// </summary>
        public ProcessingTypeViewModel(ProcessingTypeViewModel backingDataProcessingTypeViewModel)
        {
            Name = backingDataProcessingTypeViewModel.Name;
            HasStatistics = backingDataProcessingTypeViewModel.HasStatistics;
            PathsUsageStatisticsViewModel = new UsageStatisticsViewModel(backingDataProcessingTypeViewModel.Name);
            backingDataProcessingTypeViewModel.MaxAvailableDspPaths.IntValueChanged += ChangeMAxP;
            backingDataProcessingTypeViewModel.NumOfEngagedDspPaths.IntValueChanged += ChangeNDP;
            backingDataProcessingTypeViewModel.MaxAvailableInUsePaths.IntValueChanged += ChangeMAIUP;
            backingDataProcessingTypeViewModel.NumOfEngagedInUsePaths.IntValueChanged += ChangeNEIUP;
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Each control is bound under the processing type's member name plus a suffix. When
        /// HasStatistics is false nothing is loaded, and the controls keep their constructed
        /// values.
        /// </summary>
        public void ConnectToServer(AssignerScope scope)
        {
            if (!HasStatistics) { return; }
            string pcTypeName = Name.ToString();

            MaxAvailableDspPaths.ConfigureAndLoadAssignerControl(scope, pcTypeName + "DspMaxPaths");
            NumOfEngagedDspPaths.ConfigureAndLoadAssignerControl(scope, pcTypeName + "DspNumPaths");
            MaxAvailableInUsePaths.ConfigureAndLoadAssignerControl(scope, pcTypeName + "InUseMaxPaths");
            NumOfEngagedInUsePaths.ConfigureAndLoadAssignerControl(scope, pcTypeName + "InUseNumPaths");
        }

        /// <summary>
        /// Each of the four handlers reads the value from the sender rather than from a field,
        /// because a copy has no controls of its own. A sender that is not an
        /// IntAssignerControlViewModel is ignored. Updates arrive one at a time, so an in-use
        /// change is clamped against whatever maximum the statistics hold at that moment.
        /// </summary>
        private void ChangeMAxP(object pType, EventArgs eventArgs)
        {
            var maxAvailableDspPaths = pType as IntAssignerControlViewModel;

            if (maxAvailableDspPaths == null) { return; }

            PathsUsageStatisticsViewModel.MaxAvailableDspPaths = maxAvailableDspPaths.IntValue;
        }

        private void ChangeNDP(object pType, EventArgs eventArgs)
        {
            var numOfEngagedDspPaths = pType as IntAssignerControlViewModel;

            if (numOfEngagedDspPaths == null) { return; }

            PathsUsageStatisticsViewModel.NumOfEngagedDspPaths = numOfEngagedDspPaths.IntValue;
        }

        private void ChangeMAIUP(object pType, EventArgs eventArgs)
        {
            var maxAvailableInUsePaths = pType as IntAssignerControlViewModel;

            if (maxAvailableInUsePaths == null) { return; }

            PathsUsageStatisticsViewModel.MaxAvailableInUsePaths = maxAvailableInUsePaths.IntValue;
        }

        private void ChangeNEIUP(object pType, EventArgs eventArgs)
        {
            var numOfEngagedInUsePaths = pType as IntAssignerControlViewModel;

            if (numOfEngagedInUsePaths == null) { return; }

            PathsUsageStatisticsViewModel.NumOfEngagedInUsePaths = numOfEngagedInUsePaths.IntValue;
        }

        /// <summary>
        /// MaxAvailableDspPaths is assigned before NumOfEngagedInUsePaths because the in-use count
        /// is clamped to that maximum and the percentage is computed from it. With a backing
        /// maximum of 8 and an in-use count of 10, the statistics end at 8 in use and 100 percent.
        /// Had the in-use count been assigned first against an old maximum of 4, it would be
        /// clamped to 4 and stay there after the maximum became 8, giving 50 percent.
        /// </summary>
        public void RefreshUsageStatistics(ProcessingTypeViewModel backingDataProcessingTypeViewModel)
        {
            PathsUsageStatisticsViewModel.MaxAvailableDspPaths = backingDataProcessingTypeViewModel.MaxAvailableDspPaths.IntValue;
            PathsUsageStatisticsViewModel.NumOfEngagedInUsePaths = backingDataProcessingTypeViewModel.NumOfEngagedInUsePaths.IntValue;
            PathsUsageStatisticsViewModel.NumOfEngagedDspPaths = backingDataProcessingTypeViewModel.NumOfEngagedDspPaths.IntValue;
            PathsUsageStatisticsViewModel.MaxAvailableInUsePaths = backingDataProcessingTypeViewModel.MaxAvailableInUsePaths.IntValue;
        }

        #endregion
    }
}
