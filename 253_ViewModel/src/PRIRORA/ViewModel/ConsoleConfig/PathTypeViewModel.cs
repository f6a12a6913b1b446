/*
 * Describes one path type for console configuration: its name, regularity, feature flags,
 * processing type, offered feed points and two slave limits. An instance built by the first
 * constructor for a non-VCA name owns two integer assigner controls. ConnectToServer loads those
 * controls from a scope, and each later value change updates the matching limit and raises
 * MaxPathSlavesAllowedChanged or MaximumInUsePathSlavesAllowedChanged carrying the value in an
 * IntValueEventArgs. An instance built by the second constructor copies a backing instance's
 * settings and subscribes to those two events, so its limits follow the backing one. For VCA the
 * limits are fixed at construction and no controls exist.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    public class PathTypeViewModel : UIFramework.ViewModel
    {
        #region Private Fields

        /// <summary>
        /// Assigner control whose value feeds MaximumPathSlavesAllowed; it is created only by the
        /// first constructor for a non-VCA name and is null otherwise.
        /// </summary>
        private readonly IntAssignerControlViewModel _currentSlaveInUseMaxViewModel;
        /// <summary>
        /// Assigner control whose value feeds MaximumInUsePathSlavesAllowed; it is created and left
        /// null in exactly the same cases as _currentSlaveInUseMaxViewModel.
        /// </summary>
        private readonly IntAssignerControlViewModel _currentSlaveInUseViewModel;
        private ObservableCollection<BusFeedPoint> _availableFeedPoints;
        private int _maximumPathSlavesAllowed;
        private int _maximumInUsePathSlavesAllowed;
        /// <summary>
        /// Raised with EventArgs.Empty after AddFeedPoint appends a new point, while the two limit
        /// events below carry the new value in an IntValueEventArgs.
        /// </summary>
        public event EventHandler AvailableFeedPointsChanged;
        public event EventHandler MaxPathSlavesAllowedChanged;
        public event EventHandler MaximumInUsePathSlavesAllowedChanged;

        private PathTypeName _name;
        private bool _hasFeedPoint;
        private bool _hasFormat;
        private bool _canDeallocateDsp;
        private bool _isDspApplicable;
        private AssignerRegularity _regularity;
        private ProcessingTypeViewModel _pathProcessingTypeViewModel;
        private bool _canEditSeparatePaths;

        #endregion

        #region Public Properties

        public PathTypeName Name
        {
            get { return _name; }
            private set { _name = value; }
        }

        public bool HasFeedPoint
        {
            get { return _hasFeedPoint; }
            set { _hasFeedPoint = value; }
        }

        public bool HasFormat
        {
            get { return _hasFormat; }
            set { _hasFormat = value; }
        }

        public bool CanDeallocateDsp
        {
            get { return _canDeallocateDsp; }
            set { _canDeallocateDsp = value; }
        }

        public bool IsDspApplicable
        {
            get { return _isDspApplicable; }
            set { _isDspApplicable = value; }
        }

        public AssignerRegularity Regularity
        {
            get { return _regularity; }
            set { _regularity = value; }
        }

        public ProcessingTypeViewModel PathProcessingType
        {
            get { return _pathProcessingTypeViewModel; }
            private set { _pathProcessingTypeViewModel = value; }
        }

        public ObservableCollection<BusFeedPoint> AvailableFeedPoints
        {
            get { return _availableFeedPoints; }
            set
            {
                _availableFeedPoints = value;
                OnPropertyChanged("AvailableFeedPoints");
            }
        }

        /// <summary>
        /// Looks a feed point up by its enum member name. When HasFeedPoint is false it returns
        /// BusFeedPoint.NoFeedPoint without parsing. Otherwise Enum.Parse throws for a null or
        /// unrecognised name, and a parsed point that is not in AvailableFeedPoints yields the
        /// enum's default (zero) value from FirstOrDefault.
        /// </summary>
        public BusFeedPoint this[string busFeedPointName]
        {
            get
            {
                if (!HasFeedPoint) { return BusFeedPoint.NoFeedPoint; }
                var busFeedPointValue = Enum.Parse(typeof(BusFeedPoint), busFeedPointName);
                if (busFeedPointValue == null) { throw new Exception("PathTypeViewModel: BusFeedPoint name is null."); }
                return AvailableFeedPoints.FirstOrDefault(busFeedPoint => busFeedPoint == (BusFeedPoint)busFeedPointValue);
            }
        }

        public int MaximumPathSlavesAllowed
        {
            get { return _maximumPathSlavesAllowed; }
            set
            {
                _maximumPathSlavesAllowed = value;
                OnPropertyChanged("MaximumPathSlavesAllowed");
            }
        }

        public int MaximumInUsePathSlavesAllowed
        {
            get { return _maximumInUsePathSlavesAllowed; }
            set
            {
                _maximumInUsePathSlavesAllowed = value;
                OnPropertyChanged("MaximumInUsePathSlavesAllowed");
            }
        }

        public bool CanEditSeparatePaths
        {
            get { return _canEditSeparatePaths; }
            private set { _canEditSeparatePaths = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the backing instance. For VCA both limits come from the per-VCA maximum. For any
        /// other name the two assigner controls are created and wired here, but their values arrive
        /// only after ConnectToServer has run.
        /// </summary>
        public PathTypeViewModel(PathTypeName name, AssignerRegularity regularity, ProcessingTypeViewModel processingType,
            bool hasFeedPoint = true, bool hasFormat = true, bool canDeallocateDsp = true, bool isDspApplicable = true,
            bool canEditSeparatePaths = true)
        {
            Name = name;
            AvailableFeedPoints = new ObservableCollection<BusFeedPoint>();
            Regularity = regularity;
            HasFeedPoint = hasFeedPoint;
            HasFormat = hasFormat;
            CanDeallocateDsp = canDeallocateDsp;
            IsDspApplicable = isDspApplicable;
            PathProcessingType = processingType;

            if (Name == PathTypeName.VCA)
            {
                // MaximumPathSlavesAllowed is assigned first and the same value is then assigned
                // to MaximumInUsePathSlavesAllowed, each raising its own property change; neither
                // Changed event is raised here.
                MaximumInUsePathSlavesAllowed = MaximumPathSlavesAllowed = AssignerRegularityHelper.Max(AssignerRegularity.PerVca);
            }
            else
            {
                _currentSlaveInUseMaxViewModel = new IntAssignerControlViewModel();
                _currentSlaveInUseMaxViewModel.IntValueChanged += SlaveInUseMaxViewModel_IntValueChanged;

                _currentSlaveInUseViewModel = new IntAssignerControlViewModel();
                _currentSlaveInUseViewModel.IntValueChanged += SlaveInUseMaxViewModelOnIntValueChanged;
            }

            CanEditSeparatePaths = canEditSeparatePaths;
        }

        /// <summary>
        /// Builds a copy that mirrors a backing instance. Flags and both limits are copied once,
        /// feed points start empty rather than copied, and the processing type is the one passed
        /// in. The assigner controls stay null, so later limit changes reach this copy only through
        /// the backing instance's events.
        /// </summary>
        public PathTypeViewModel(PathTypeViewModel backingDataPathTypeViewModel, ProcessingTypeViewModel backingDataProcessingTypeViewModel)
        {
            Name = backingDataPathTypeViewModel.Name;
            AvailableFeedPoints = new ObservableCollection<BusFeedPoint>();
            Regularity = backingDataPathTypeViewModel.Regularity;
            HasFeedPoint = backingDataPathTypeViewModel.HasFeedPoint;
            HasFormat = backingDataPathTypeViewModel.HasFormat;
            CanDeallocateDsp = backingDataPathTypeViewModel.CanDeallocateDsp;
            IsDspApplicable = backingDataPathTypeViewModel.IsDspApplicable;
            CanEditSeparatePaths = backingDataPathTypeViewModel.CanEditSeparatePaths;
            PathProcessingType = backingDataProcessingTypeViewModel;

            MaximumPathSlavesAllowed = backingDataPathTypeViewModel.MaximumPathSlavesAllowed;
            // Once subscribed, the backing instance's event holds a reference to this copy for as
            // long as the handler stays attached, and nothing in this class detaches it.
            backingDataPathTypeViewModel.MaxPathSlavesAllowedChanged += BackingMaxPathSlavesAllowedChanged;


            MaximumInUsePathSlavesAllowed = backingDataPathTypeViewModel.MaximumInUsePathSlavesAllowed;
            backingDataPathTypeViewModel.MaximumInUsePathSlavesAllowedChanged += BackingMaximumInUsePathSlavesAllowedChanged;
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Loads the two limit controls from the scope. VCA returns first because its controls were
        /// never created. Each key is the Regularity member name plus a suffix, so for PerVca the
        /// keys are PerVcaMaxDspSlaves and PerVcaMaxInUseSlaves.
        /// </summary>
        public void ConnectToServer(AssignerScope scope)
        {
            if (Name == PathTypeName.VCA) { return; }

            _currentSlaveInUseMaxViewModel.ConfigureAndLoadAssignerControl(scope, Regularity + "MaxDspSlaves");
            _currentSlaveInUseViewModel.ConfigureAndLoadAssignerControl(scope, Regularity + "MaxInUseSlaves");
        }

        public void AddFeedPoint(BusFeedPoint busFeedPoint)
        {
            // Duplicates are ignored, so AvailableFeedPointsChanged fires only when the collection
            // actually grows.
            if (AvailableFeedPoints.Contains(busFeedPoint)) { return; }

            AvailableFeedPoints.Add(busFeedPoint);
            UpdateUI(OnAvailableFeedPointsChanged);
        }

        /// <summary>
        /// Runs when the max-slaves control changes. It stores the value locally, then announces it
        /// so copies built by the second constructor pick it up through
        /// BackingMaxPathSlavesAllowedChanged.
        /// </summary>
        private void SlaveInUseMaxViewModel_IntValueChanged(object sender, EventArgs e)
        {
            MaximumPathSlavesAllowed = _currentSlaveInUseMaxViewModel.IntValue;
            OnMaxPathSlavesAllowedChanged(_currentSlaveInUseMaxViewModel.IntValue);
        }

        /// <summary>
        /// Same pattern for the in-use control, which feeds copies through
        /// BackingMaximumInUsePathSlavesAllowedChanged.
        /// </summary>
        private void SlaveInUseMaxViewModelOnIntValueChanged(object sender, EventArgs eventArgs)
        {
            MaximumInUsePathSlavesAllowed = _currentSlaveInUseViewModel.IntValue;
            OnMaximumInUsePathSlavesAllowedChanged(_currentSlaveInUseViewModel.IntValue);
        }

        /// <summary>
        /// Attached to a backing instance's event. Arguments that are not IntValueEventArgs are
        /// ignored; the raisers in this class always send one.
        /// </summary>
        private void BackingMaxPathSlavesAllowedChanged(object sender, EventArgs e)
        {
            var maxPathSlvAToDnte = e as IntValueEventArgs;
            if (maxPathSlvAToDnte == null) { return; }
            MaximumPathSlavesAllowed = maxPathSlvAToDnte.IntValue;
        }

        private void BackingMaximumInUsePathSlavesAllowedChanged(object sender, EventArgs eventArgs)
        {
            var maxPathSlvAToDnte = eventArgs as IntValueEventArgs;
            if (maxPathSlvAToDnte == null) { return; }
            MaximumInUsePathSlavesAllowed = maxPathSlvAToDnte.IntValue;
        }

        /// <summary>
        /// Replaces the processing type after construction and raises no property change for
        /// PathProcessingType.
        /// </summary>
        public void SetLocalProcessingType(ProcessingTypeViewModel processingTypeViewModel)
        {
            PathProcessingType = processingTypeViewModel;
        }

        #endregion

        #region Event Dispatching

        // Create the OnAvailableFeedPointsChanged method to raise the event
        protected virtual void OnAvailableFeedPointsChanged()
        {
            // Copying the delegate to a local first means that a handler removed between the null
            // check and the call cannot cause a null invocation.
            var handler = AvailableFeedPointsChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        // Create the OnMaxPathSlavesAllowedChanged method to raise the event
        protected virtual void OnMaxPathSlavesAllowedChanged(int newValue)
        {
            var handler = MaxPathSlavesAllowedChanged;
            if (handler != null)
                handler(this, new IntValueEventArgs(newValue));
        }

        protected virtual void OnMaximumInUsePathSlavesAllowedChanged(int newValue)
        {
            var handler = MaximumInUsePathSlavesAllowedChanged;
            if (handler != null)
                handler(this, new IntValueEventArgs(newValue));
        }

        #endregion
    }
}
