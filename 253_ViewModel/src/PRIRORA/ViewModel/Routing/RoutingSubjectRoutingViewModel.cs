/*
 * Base for tree-based routing views built around one I/O routing point. Setting that point updates
 * a display label and reruns the queries, and Enabled blocks use while any subject is unusable.
 * Derived classes decide which display numbers are valid and which subject style they show.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.UtilsLib;


namespace PRIRORA.ViewModel.Routing
{
    public abstract class RoutingSubjectRoutingViewModel : TreeSubjectRoutingViewModel
    {
        private readonly IProvidesRoutingPointLabel _routingPointLabelProvider;
    
        private IoRoutingPoint _subjectRoutingPoint = IoRoutingPoint.Invalid;
        private string _routingPointLabel = string.Empty;


        protected RoutingSubjectRoutingViewModel(QueryResultsViewModel queryResults, IServiceClientContextProvider contextProvider, GroupingMode subjectsGroupingMode = GroupingMode.Physical, IProvidesRoutingPointLabel routingPointLabelProvider = null)
            : base(queryResults, contextProvider, subjectsGroupingMode)
        {
            PriroraAssert.Assert(queryResults != null, nameof(queryResults) + " is null");

            // Without a provider, labels come from DefaultRoutingPointLabelGenerator, so unmapped
            // points show their enum name.
            _routingPointLabelProvider = routingPointLabelProvider ?? DefaultRoutingPointLabelGenerator.Instance;
        }


        public IoRoutingPoint SubjectRoutingPoint
        {
            get { return _subjectRoutingPoint; }
            set
            {
                if (_subjectRoutingPoint.Equals(value))
                {
                    return;
                }

                _subjectRoutingPoint = value;
                OnPropertyChanged(nameof(SubjectRoutingPoint));
                // The label is updated before the queries rerun, and both happen only when the
                // point actually changed.
                RoutingPointLabel = _routingPointLabelProvider.CreateLabel(_subjectRoutingPoint.RoutingPoint);
                ReRunQueries();
            }
        }

        public string RoutingPointLabel
        {
            get { return _routingPointLabel; }
            set
            {
                if (_routingPointLabel.Equals(value))
                {
                    return;
                }

                _routingPointLabel = value;
                OnPropertyChanged(nameof(RoutingPointLabel));
            }
        }

        public override bool Enabled
        {
            get
            {
                // Only RoutingSubject entries are checked; with no such subjects both Any tests
                // are false, and the decision passes to the routing point and base checks.
                var subjects = Subjects.OfType<RoutingSubject>().ToArray();

                // One subject with a default regularity, or with a display number rejected by
                // ValidateDisplayNumber, disables the whole view.
                if (subjects.Any(IsDefaultChannel) ||
                    subjects.Any(IsInvalidDigitalChannel))
                    return false;

                if (IoRoutingPoint.Invalid.Equals(SubjectRoutingPoint)) return false;

                return base.Enabled;
            }
        }

        private static bool IsDefaultChannel(RoutingSubject subject)
        {
            return subject.Regularity == default(AssignerRegularity);
        }

        private bool IsInvalidDigitalChannel(RoutingSubject subject)
        {
            return !ValidateDisplayNumber(subject.DisplayNumber);
        }

        /// <summary>
        /// Derived classes define the valid display number range that Enabled applies to every
        /// subject.
        /// </summary>
        protected abstract bool ValidateDisplayNumber(int displayNumber);

        public abstract SubjectStyle SubjectStyle { get; }
    }
}
