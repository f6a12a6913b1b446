/*
 * Keeps a routing range, a lower and an upper display number, for one chosen regularity, and turns
 * it into the two range subjects used by the routing queries. Choosing a regularity refreshes the
 * cached list of visible display numbers and resets the range to that list's first and last
 * entries. Only the current regularity's path number map control is subscribed, so map edits for
 * other regularities are ignored. Each accepted change to the range or regularity ends by
 * rerunning the queries, and a map edit reruns them only when it invalidates a bound.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;
using PRIRORA.UIFramework.Assigner;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PRIRORA.ViewModel.Routing
{
    public class SubjectRangeRoutingViewModel : RoutingSubjectRoutingViewModel
    {
        /// <summary>
        /// Stays in step with the ValueChanged subscription: the setter moves the handler from the
        /// old regularity's control to the new one before storing the value.
        /// </summary>
        private AssignerRegularity _routingRegularity;
        private int _lowerDisplayNumber;
        private int _upperDisplayNumber;
        private bool _anyDisplayNumbersInUse;

        public SubjectRangeRoutingViewModel(QueryResultsViewModel queryResults, IServiceClientContextProvider contextProvider)
            : base(queryResults, contextProvider, GroupingMode.AutoByRegularity)
        {
            AddChildren(SupportedSubjects = new SupportedSubjectRegularitiesViewModel());
            UpdateVisibleDisplayNumbers();
            RecheckAvailableNumbers();
        }

        public SupportedSubjectRegularitiesViewModel SupportedSubjects { get; private set; }

        public AssignerRegularity RoutingRegularity
        {
            get { return _routingRegularity; }
            set
            {
                // Values outside the supported list are dropped silently, so nothing changes and
                // no notifications fire.
                if (!SupportedSubjects.Regularities.Select(r => r.Regularity).Contains(value))
                    return;
                if (_routingRegularity.Equals(value))
                    return;
                // The handler is detached from the previous regularity's control first, so map
                // edits for a regularity that is no longer selected do not reach
                // PathNumMap_Changed.
                var oldPicker = PathNumMapViewModel.Instance.GetMapViewerControl(_routingRegularity);
                if (oldPicker != null)
                    oldPicker.ValueChanged -= PathNumMap_Changed;
                var newPicker = PathNumMapViewModel.Instance.GetMapViewerControl(value);
                if (newPicker != null)
                    newPicker.ValueChanged += PathNumMap_Changed;
                _routingRegularity = value;
                OnPropertyChanged("RoutingRegularity");
                OnPropertyChanged("RoutingRegularityDisplayName");
                // The visible numbers must be refreshed before RecheckAvailableNumbers, because
                // the new bounds are taken from that cached array.
                UpdateVisibleDisplayNumbers();
                RecheckAvailableNumbers();
            }
        }

        public string RoutingRegularityDisplayName
        {
            get { return AssignerRegularityNamesHelper.FullDisplayName(_routingRegularity); }
        }

        /// <summary>
        /// Cached snapshot of the current regularity's visible display numbers, and the only set a
        /// bound may take; it is empty while the regularity is NotSet.
        /// </summary>
        private int[] VisibleDisplayNumbers { get; set; }

        public int LowerDisplayNumber
        {
            get { return _lowerDisplayNumber; }
            set
            {
                // Queries rerun once here, even when the other bound was also moved to keep the
                // range ordered.
                if (SetLowerDisplayNumber(value))
                    ReRunQueries();
            }
        }

        public int UpperDisplayNumber
        {
            get { return _upperDisplayNumber; }
            set
            {
                if (SetUpperDisplayNumber(value))
                    ReRunQueries();
            }
        }

        public bool AnyDisplayNumbersInUse
        {
            get { return _anyDisplayNumbersInUse; }
            private set
            {
                if (_anyDisplayNumbersInUse == value)
                    return;
                _anyDisplayNumbersInUse = value;
                OnPropertyChanged("AnyDisplayNumbersInUse");
            }
        }

        public override SubjectStyle SubjectStyle { get { return SubjectStyle.RangeSubject; } }

        /// <summary>
        /// A range cannot be routed until a regularity has been chosen.
        /// </summary>
        public override bool Enabled { get { return base.Enabled && RoutingRegularity != AssignerRegularity.NotSet; } }

        private void UpdateVisibleDisplayNumbers()
        {
            VisibleDisplayNumbers =
                RoutingRegularity == AssignerRegularity.NotSet ? new int[0] :
                PathNumMapViewModel.Instance.GetVisibleDisplayNumbers(RoutingRegularity).ToArray();
        }

        /// <summary>
        /// Returns false for an unchanged or non-visible value, and true when the lower bound was
        /// stored. For example, with lower 3, upper 5 and 7 visible, setting 7 raises the upper
        /// bound to 7 as well, so lower never exceeds upper.
        /// </summary>
        private bool SetLowerDisplayNumber(int value)
        {
            if (_lowerDisplayNumber == value)
                return false;
            if (!ValidateDisplayNumber(value))
                return false;
            _lowerDisplayNumber = value;
            OnPropertyChanged("LowerDisplayNumber");
            if (_lowerDisplayNumber > _upperDisplayNumber)
                SetUpperDisplayNumber(_lowerDisplayNumber);
            return true;
        }

        private bool SetUpperDisplayNumber(int value)
        {
            if (_upperDisplayNumber == value)
                return false;
            if (!ValidateDisplayNumber(value))
                return false;
            _upperDisplayNumber = value;
            OnPropertyChanged("UpperDisplayNumber");
            // Mirror of the lower-bound rule: setting upper 2 while lower is 4 pulls lower down to
            // 2, provided 2 is visible.
            if (_lowerDisplayNumber > _upperDisplayNumber)
                SetLowerDisplayNumber(_upperDisplayNumber);
            return true;
        }

        /// <summary>
        /// Resets the range to span the whole visible list and then always reruns the queries. With
        /// visible numbers [5, 9] and a previous range of 0..0, upper becomes 9 first and then
        /// lower becomes 5.
        /// </summary>
        private void RecheckAvailableNumbers()
        {
            int[] visibleDisplayNumbers = VisibleDisplayNumbers;
            if (visibleDisplayNumbers.Length > 0)
            {
                AnyDisplayNumbersInUse = true;
                SetUpperDisplayNumber(visibleDisplayNumbers[visibleDisplayNumbers.Length - 1]);
                SetLowerDisplayNumber(visibleDisplayNumbers[0]);
            }
            else
            {
                // The fields are written directly because 0 is not a visible number, and
                // ValidateDisplayNumber would reject it from an empty list.
                AnyDisplayNumbersInUse = false;
                _lowerDisplayNumber = _upperDisplayNumber = 0;
                OnPropertyChanged("LowerDisplayNumber");
                OnPropertyChanged("UpperDisplayNumber");
            }
            ReRunQueries();
        }


        protected override bool ValidateDisplayNumber(int displayNumber)
        {
            // An empty visible list makes every number invalid.
            return VisibleDisplayNumbers.Contains(displayNumber);
        }

        private IEnumerable<Subject> GetRangeSubjects()
        {
            // Exactly two subjects are produced, lower then upper; when the bounds are equal, both
            // subjects carry the same number.
            return new[] { _lowerDisplayNumber, _upperDisplayNumber }.Select(
                displayNumber => new RoutingSubject(_routingRegularity, displayNumber, 0, IoRoutingPoint));
        }

        protected override SubjectCollection GetSubjects()
        {
            var ioStyle = IoRoutingPoint.IoStyle;
            // No subjects are offered while the routing point has no IO style.
            return ioStyle == RoutingAssignerArgs.IoStyle.None
                       ? SubjectCollection.Empty
                       : new SubjectCollection(GetRangeSubjects(), ioStyle, SubjectStyle.RangeSubject, 0,
                                               picksAppendedRunsAsSubjects: false, grouping: GroupingMode.AutoByRegularity);
        }

        public override IPicksQueryResults GetQueryResultsPicker()
        {
            return new RangeResultPicker(SelectedResults);
        }

        public override void Load()
        {
            base.Load();
            // After the base load, a regularity that is not in the supported list is replaced with
            // the first supported one, or with NotSet when the list is empty.
            EnsureSupportedRoutingRegularity();
        }

        private void EnsureSupportedRoutingRegularity()
        {
            ReadOnlyObservableCollection<RegularityViewModel> supportedRegularities = SupportedSubjects.Regularities;
            if (supportedRegularities.Select(r => r.Regularity).Contains(RoutingRegularity))
                return;
            RegularityViewModel firstRegularityViewModel = supportedRegularities.FirstOrDefault();
            RoutingRegularity = firstRegularityViewModel != null ? firstRegularityViewModel.Regularity : AssignerRegularity.NotSet;
        }

        private void PathNumMap_Changed(object sender, EventArgs e)
        {
            UpdateVisibleDisplayNumbers();
            // A map edit that leaves both bounds visible keeps the user's range and reruns
            // nothing; otherwise the range is reset to the full visible list.
            if (!ValidateDisplayNumber(LowerDisplayNumber) || !ValidateDisplayNumber(UpperDisplayNumber))
                RecheckAvailableNumbers();
        }

        /// <summary>
        /// A simple container class for the regularities which the routing range selection supports as subjects.
        /// </summary>
        public class SupportedSubjectRegularitiesViewModel : ContainerViewModel
        {
            public SupportedSubjectRegularitiesViewModel()
            {
            }

            public ReadOnlyObservableCollection<RegularityViewModel> Regularities { get; set; }
        }
    }
}
