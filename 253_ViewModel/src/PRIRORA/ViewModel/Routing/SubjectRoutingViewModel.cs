/*
 * Keeps a set of routing subjects in step with a tree of routable domains and turns user commands
 * into routing requests. Setting IoRoutingPoint rebuilds the subject map, and while Enabled holds
 * it sends the map to RoutableDomainsQuery. That query's Built, Adjusted and Cleared events, and
 * DomainLists' SelectionsChanged event, recompute the cached Any… flags. The command CanExecute
 * checks read those flags. Each Do… method collects domains from the current tree and sends one
 * request through RoutableDomainsQuery.ClearBuilder. ConnectToServer has to run once so that both
 * queries get a function id and load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using AttachedCommandBehavior;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.Routing
{
	public abstract class SubjectRoutingViewModel : PRIRORA.UIFramework.ViewModel
	{
        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("SubjectRoutingViewModel", true);

	    /// <summary>
	    /// The three query and list fields are built by their field initializers before this body
	    /// runs, so subscribing to their events here cannot meet a null. The handlers stay attached
	    /// for the object's lifetime.
	    /// </summary>
	    protected SubjectRoutingViewModel()
		{
			RoutableDomainsQuery.BuiltResults += OnResultsBuilt;
			RoutableDomainsQuery.AdjustedResults += OnResultsAdjusted;

            RoutableDomainsQuery.ClearedResults += OnResultsCleared;

            DomainLists.SelectionsChanged += OnSelectionsChanged;

			InitializeCommands();
		}

        /// <summary>
        /// Before the first results exist, ResultsTree is null and this yields an empty sequence.
        /// Every Any test over it is then false, so no command is enabled yet.
        /// </summary>
        protected IEnumerable<RoutingDomainViewModel> Domains
        {
            get
            {
                ObservableCollection<RoutingDomainViewModel> rootDomains = RoutableDomainsQuery.ResultsTree;

                return rootDomains == null
                    ? Enumerable.Empty<RoutingDomainViewModel>()
                    : rootDomains.SearchServer();
            }
        }

        /// <summary>
        /// Re-evaluated on each read, so it reflects the IsSelected state at the moment it is
        /// enumerated.
        /// </summary>
        protected IEnumerable<RoutingDomainViewModel> SelectedDomains
        {
            get { return Domains.Where(IsDomainSelected); }
        }

        public ICommand ConnectToServerCommand { get; private set; }

        public ICommand MakeSelectedRoutesToSubjects { get; private set; }

        public ICommand UnmakeSelectedRoutesToSubjects { get; private set; }

        public ICommand UnmakeAllRoutesToSubjects { get; private set; }

        public ICommand UnmakeAllRoutesToSelected { get; private set; }

        /// <summary>
        /// Unlike the other flags, this setter is public. Like them, it calls TestDisk with the
        /// property name only when the stored value actually changes.
        /// </summary>
        public bool AnyIsRoutedToASubject
        {
            get { return _anyIsRoutedToASubject; }
            set
            {
                if (_anyIsRoutedToASubject == value)
                    return;

                _anyIsRoutedToASubject = value;

                TestDisk("AnyIsRoutedToASubject");
            }
        }

        /// <summary>
        /// True when at least one selected domain has AnyIsRouted set, whichever subject it is
        /// routed to. This flag gates UnmakeAllRoutesToSelected.
        /// </summary>
        public bool AnySelectedIsRoutedToAnything
        {
            get { return _anySelectedIsRoutedToAnything; }
            private set
            {
                if (_anySelectedIsRoutedToAnything == value)
                    return;

                _anySelectedIsRoutedToAnything = value;

                TestDisk("AnySelectedIsRoutedToAnything");
            }
        }

        /// <summary>
        /// Gates MakeSelectedRoutesToSubjects. It can be forced false by the direction rules in
        /// RefreshPropertiesDependentOnSelectedResults even when a selected domain is routable.
        /// </summary>
        public bool AnySelectedIsRoutableToASubject
        {
            get { return _anySelectedIsRoutableToASubject; }
            private set
            {
                if (_anySelectedIsRoutableToASubject == value)
                    return;

                _anySelectedIsRoutableToASubject = value;

                TestDisk("AnySelectedIsRoutableToASubject");
            }
        }

        public bool AnySelectedIsRoutedToASubject
        {
            get { return _anySelectedIsRoutedToASubject; }
            private set
            {
                if (_anySelectedIsRoutedToASubject == value)
                    return;

                _anySelectedIsRoutedToASubject = value;

                TestDisk("AnySelectedIsRoutedToASubject");
            }
        }

        /// <summary>
        /// Set from IsExhaustiveSubjectRoutingAvailable each time the selection-dependent flags are
        /// refreshed.
        /// </summary>
        public bool ExhaustiveSubjectRoutingIsAvailable
        {
            get { return _exhaustiveSubjectRoutingIsAvailable; }
            private set
            {
                if (_exhaustiveSubjectRoutingIsAvailable == value)
                    return;

                _exhaustiveSubjectRoutingIsAvailable = value;

                TestDisk("ExhaustiveSubjectRoutingIsAvailable");
            }
        }

        public RoutableDomainsQueryViewModel RoutableDomainsQuery
        {
            get { return _routableDomainsQuery; }
        }

        public RoutedDomainsQueryViewModel RoutedDomainsQuery
        {
            get { return _routedDomainsQuery; }
        }

        public DomainListsViewModel DomainLists
        {
            get { return _domainLists; }
        }

        public IoRoutingPoint IoRoutingPoint
        {
            get
            {
                return _ioRoutingPoint;
            }

            // An equal value returns early, so ReValidate runs only on a real change of point. The
            // subject map and the routable query therefore stay untouched when the same point is
            // assigned twice.
            set
            {
                if (_ioRoutingPoint.Equals(value))
                    return;

                _ioRoutingPoint = value;

                ReValidate();
            }
        }

        /// <summary>
        /// False if any subject in the current map has Session regularity, if any has a display
        /// number the subclass rejects, or if the point is still IoRoutingPoint.Invalid. The map is
        /// the one built by the last ReValidate, so this reflects the subjects as they were then
        /// and not the subjects GetRoutingSubjects would return now.
        /// </summary>
        public virtual bool Enabled
        {
            get
            {
                SubjectCollection valuesMap = _valuesMap;

                SubjectCollection s = valuesMap;

                if (s.Any(IsSessionSubject) || valuesMap.Any(HasInvalidDisplayNumber))
                    return false;

                var invalidPoint = IoRoutingPoint.Invalid;

                return !invalidPoint.Equals(IoRoutingPoint);
            }
        }

        public abstract SubjectStyle SubjectStyle { get; }

        protected RoutingDomain TargetRoutingDomain { get; private set; }

        /// <summary>
        /// Output style makes the subjects destinations, and the direction rules below branch on
        /// this.
        /// </summary>
        private bool SubjectsAreDests
        {
            get { return IoRoutingPoint.IoStyle == IoStyle.Output; }
        }

        protected abstract IEnumerable<RoutingDomain> GetDomainsToRoute(bool exhaustive);

        protected abstract RoutingSubject[] GetRoutingSubjects();

        protected abstract bool ValidateDisplayNumber(int displayNumber);

        /// <summary>
        /// Replaced only in ReValidate, and passed as Subjects in every make/clear/delete request
        /// except DoUnmakeAllRoutesToSelected.
        /// </summary>
        private SubjectCollection _valuesMap = SubjectCollection.Empty;

        private bool _anyIsRoutedToASubject;

        private bool _anySelectedIsRoutedToAnything;

        private bool _anySelectedIsRoutableToASubject;

        private bool _anySelectedIsRoutedToASubject;

        private bool _exhaustiveSubjectRoutingIsAvailable;

        private readonly RoutableDomainsQueryViewModel _routableDomainsQuery = new RoutableDomainsQueryViewModel();

        private readonly RoutedDomainsQueryViewModel _routedDomainsQuery = new RoutedDomainsQueryViewModel();

        private readonly DomainListsViewModel _domainLists = new DomainListsViewModel();

        /// <summary>
        /// Starts Invalid, so Enabled stays false and the result handlers do nothing until a valid
        /// point is assigned.
        /// </summary>
        private IoRoutingPoint _ioRoutingPoint = IoRoutingPoint.Invalid;

        /// <summary>
        /// The connect command has no CanExecute delegate. Each of the other four is gated by one
        /// of the cached flags.
        /// </summary>
        private void InitializeCommands()
        {
            ConnectToServerCommand = new SimpleCommand
            {
                ExecuteDelegate = ExecuteConnectToServer
            };

            MakeSelectedRoutesToSubjects = new SimpleCommand
            {
                ExecuteDelegate = ExecuteMakeSelectedRoutesToSubjects,
                CanExecuteDelegate = CanMakeSelectedRoutesToSubjects
            };

            UnmakeSelectedRoutesToSubjects = new SimpleCommand
            {
                ExecuteDelegate = ExecuteUnmakeSelectedRoutesToSubjects,
                CanExecuteDelegate = CanUnmakeSelectedRoutesToSubjects
            };

            UnmakeAllRoutesToSubjects = new SimpleCommand
            {
                ExecuteDelegate = ExecuteUnmakeAllRoutesToSubjects,
                CanExecuteDelegate = CanUnmakeAllRoutesToSubjects
            };

            UnmakeAllRoutesToSelected = new SimpleCommand
            {
                ExecuteDelegate = ExecuteUnmakeAllRoutesToSelected,
                CanExecuteDelegate = CanUnmakeAllRoutesToSelected
            };
        }

        /// <summary>
        /// A fresh result tree replaces the roots in DomainLists before the flags are recomputed,
        /// so the selection queries read the new tree. Results that arrive while disabled are
        /// ignored entirely.
        /// </summary>
        private void OnResultsBuilt(object sender, EventArgs e)
        {
            if (!Enabled)
                return;

            SetRootDomains();

            RefreshPropertiesDependentOnResults();

            RefreshRoutedDomainsQuery();
        }

        /// <summary>
        /// An adjusted result keeps the existing roots and only revalidates the current selections
        /// before the same two refreshes.
        /// </summary>
        private void OnResultsAdjusted(object sender, EventArgs e)
        {
            if (!Enabled)
                return;

            DomainLists.ValidateSelections();

            RefreshPropertiesDependentOnResults();

            RefreshRoutedDomainsQuery();
        }

        /// <summary>
        /// Runs whether or not Enabled holds.
        /// </summary>
        private void OnResultsCleared(object sender, EventArgs e)
        {
            DomainLists.PrintConfig();
        }

        /// <summary>
        /// A selection change leaves AnyIsRoutedToASubject as last computed from the results and
        /// refreshes only the selection-based flags.
        /// </summary>
        private void OnSelectionsChanged(object sender, EventArgs e)
        {
            RefreshPropertiesDependentOnSelectedResults();

            RefreshRoutedDomainsQuery();
        }

        private void SetRootDomains()
        {
            DomainLists.SetRootDomains(RoutableDomainsQuery.ResultsTree);
        }

        protected virtual void ReValidate()
        {
            // The map is rebuilt before Enabled is read, because Enabled inspects this new map.
            _valuesMap = new SubjectCollection(GetRoutingSubjects(), SubjectStyle, 0);

            if (Enabled)
            {
                RoutableDomainsQuery.CloseTemplate(_valuesMap);
            }
            else
            {
                // When disabled, it calls OrderStub and sends an UpdateCollections request that
                // carries no subjects or domains.
                RoutableDomainsQuery.OrderStub();
                RoutableDomainsQuery.ClearBuilder(new RoutingValueEventArgs
                {
                    Request = RoutingRequest.UpdateCollections
                });
            }
        }

        private void RefreshPropertiesDependentOnResults()
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "RefreshPropertiesDependentOnResults");

            try
            {
                // This must be set before the selection refresh, because that refresh reads it for
                // the direction rule.
                AnyIsRoutedToASubject = Domains.Any(DomainSubjectIsRouted);

                RefreshPropertiesDependentOnSelectedResults();
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "RefreshPropertiesDependentOnResults");
            }
        }

        private void RefreshPropertiesDependentOnSelectedResults()
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "RefreshPropertiesDependentOnSelectedResults");

            try
            {
                RoutingDomainViewModel[] selectedDomains = SelectedDomains.ToArray();

                // This must come before IsExhaustiveSubjectRoutingAvailable, which returns false
                // when TargetRoutingDomain is null.
                TargetRoutingDomain = selectedDomains.GetTargetRoutingDomain();

                AnySelectedIsRoutedToAnything = selectedDomains.Any(DomainAnyIsRouted);

                // Example: with an Output point and any domain in the whole tree routed to a
                // subject, this is true, and routable-to-subject becomes false no matter which
                // domains are selected.
                bool setIsRoutedToAPossibleDest = SubjectsAreDests && AnyIsRoutedToASubject;

                // With an input-side point, one selected domain that is routed but whose subject
                // is not routable blocks making routes for the whole selection.
                bool destIsRoutedToAPossibleSet = !SubjectsAreDests && selectedDomains.Any(IsRoutedButSubjectNotRoutable);

                bool anySelectedIsRoutableToASubject = !setIsRoutedToAPossibleDest && !destIsRoutedToAPossibleSet
                    ? selectedDomains.Any(IsSubjectRoutableButNotRouted)
                    : false;

                AnySelectedIsRoutableToASubject = anySelectedIsRoutableToASubject;

                AnySelectedIsRoutedToASubject = selectedDomains.Any(SelectedSubjectIsRouted);

                ExhaustiveSubjectRoutingIsAvailable = IsExhaustiveSubjectRoutingAvailable(selectedDomains);

                Trace.TraceEvent(TraceEventType.Verbose, 0, "RefreshPropertiesDependentOnSelectedResults: any selected routed={0}, any selected routable to a subject={1}, any selected routed to a subject={2}",
                    AnySelectedIsRoutedToAnything, AnySelectedIsRoutableToASubject, AnySelectedIsRoutedToASubject);
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "RefreshPropertiesDependentOnSelectedResults");
            }
        }

        /// <summary>
        /// Example: TotalComponentCount is 3 and PickRoutableRange yields 5 domains. The first 3
        /// must all have SubjectIsRoutable. For destination subjects that is enough. Otherwise
        /// every domain from SearchServer on those 3 must have AnyIsRouted false. If only 2 domains
        /// were yielded, the result is false.
        /// </summary>
        private bool IsExhaustiveSubjectRoutingAvailable(IEnumerable<RoutingDomainViewModel> selectedDomains)
        {
            if (SubjectsAreDests && AnyIsRoutedToASubject)
                return false;
            else if (TargetRoutingDomain == null)
                return false;

            SubjectCollection subjects = RoutableDomainsQuery.Subjects;

            if (subjects == null)
                return false;

            ushort totalComponentCount = subjects.TotalComponentCount;

            if (totalComponentCount == 0)
                return false;

            // The candidates are the RoutingDomains wrapped by the selected view models, in
            // selection order, passed to the target domain's PickRoutableRange.
            RoutingDomain[] rangeOfRoutableDomains = TargetRoutingDomain.PickRoutableRange(selectedDomains.SelectMany(GetWrappedDomains)).ToArray();

            if (rangeOfRoutableDomains.Length < totalComponentCount)
                return false;

            // Only as many domains as the subjects' total component count are checked. Any extra
            // domains in the range are ignored.
            RoutingDomain[] rangeOfRoutableRangeThatCanBeMadeRoutable = rangeOfRoutableDomains.Take(totalComponentCount).ToArray();

            if (!rangeOfRoutableRangeThatCanBeMadeRoutable.All(DomainSubjectIsRoutable))
                return false;
            else if (SubjectsAreDests)
                return true;

            IEnumerable<RoutingDomain> rangeOfRoutableRangeThatCanBeMadeRoutableToExisting = rangeOfRoutableRangeThatCanBeMadeRoutable.SelectMany(FlattenDomain);

            return rangeOfRoutableRangeThatCanBeMadeRoutableToExisting.All(DomainIsNotRouted);
        }

        /// <summary>
        /// Domains are enumerated in tree order, so the routed query follows the last selected
        /// domain in that order. When nothing is selected, its results are cleared.
        /// </summary>
        private void RefreshRoutedDomainsQuery()
        {
            RoutingDomainViewModel selected = SelectedDomains.LastOrDefault();

            if (selected != null)
                RoutedDomainsQuery.CloseTemplate(selected);
            else
                RoutedDomainsQuery.ClearResults();
        }

        private static bool IsDomainSelected(RoutingDomainViewModel domain)
        {
            return domain.IsSelected;
        }

        private static bool IsSessionSubject(RoutingSubject subject)
        {
            return subject.Regularity == AssignerRegularity.Session;
        }

        private bool HasInvalidDisplayNumber(RoutingSubject subject)
        {
            return !ValidateDisplayNumber(subject.DisplayNumber);
        }

        private string _connectedServerId;

        /// <summary>
        /// Null or empty ids throw. After a successful connect, later calls return without effect,
        /// even with a different id. The id is stored only after both loads, so a throw from either
        /// load leaves the instance unconnected and the call can be retried.
        /// </summary>
        public void ConnectToServer(string serverId)
        {
            if (String.IsNullOrEmpty(serverId))
                throw new ArgumentNullException("serverId");

            if (!String.IsNullOrEmpty(_connectedServerId))
                return;

            RoutableDomainsQuery.SetIdOfDirectlyAssignedFunction(new NetworkFunctionId(serverId, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
            RoutableDomainsQuery.LoadIt();

            // The second query uses the same server id with ".Query" appended, and the same
            // regularity and location.
            RoutedDomainsQuery.SetIdOfDirectlyAssignedFunction(new NetworkFunctionId(serverId + ".Query", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
            RoutedDomainsQuery.LoadIt();

            _connectedServerId = serverId;
        }

        private void ExecuteConnectToServer(object parameter)
        {
            // A parameter that is not a string becomes null here, and ConnectToServer then throws
            // ArgumentNullException.
            ConnectToServer(parameter as string);
        }

        private void ExecuteMakeSelectedRoutesToSubjects(object parameter)
        {
            // Exhaustive mode is chosen only when the command parameter is an Operations value
            // with the Exhaustive flag. Null or any other parameter gives the normal mode.
            bool exhaustive = parameter is Operations && ((Operations)parameter).HasFlag(Operations.Exhaustive);

            DoMakeSelectedRoutesToSubjects(exhaustive);
        }

        /// <summary>
        /// Domain choice is left to the subclass's GetDomainsToRoute. It returns false, with an
        /// error trace, when that yields nothing, and true once the Add request has been handed to
        /// the query. It does not check the Can… flag itself, so callers from subclasses skip that
        /// gate.
        /// </summary>
        protected bool DoMakeSelectedRoutesToSubjects(bool exhaustive = false)
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "DoMakeSelectedRoutesToSubjects");

            try
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "DoMakeSelectedRoutesToSubjects: make selected routes to/from {0}", _valuesMap);

                RoutingDomain[] selected = GetDomainsToRoute(exhaustive).ToArray();

                if (selected.Length == 0)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "DoMakeSelectedRoutesToSubjects: No routable domains selected.");
                    return false;
                }

                RoutableDomainsQuery.ClearBuilder(new RoutingValueEventArgs
                {
                    Request = RoutingRequest.MakeRoutesToSubject,
                    Operations = Operations.Add,
                    Subjects = _valuesMap,
                    Domains = selected.ToArray()
                });

                return true;
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "DoMakeSelectedRoutesToSubjects");
            }
        }

        private bool CanMakeSelectedRoutesToSubjects(object parameter)
        {
            return AnySelectedIsRoutableToASubject;
        }

        private void ExecuteUnmakeSelectedRoutesToSubjects(object parameter)
        {
            DoUnmakeSelectedRoutesToSubjects();
        }

        private bool CanUnmakeSelectedRoutesToSubjects(object parameter)
        {
            return AnySelectedIsRoutedToASubject;
        }

        protected bool DoUnmakeSelectedRoutesToSubjects()
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "DoUnmakeSelectedRoutesToSubjects");

            try
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "DoUnmakeSelectedRoutesToSubjects: Unmake selected routes to/from {0}", _valuesMap);

                // This filter keeps selected domains with AnyIsRouted. The command's CanExecute
                // tests SubjectIsRouted through AnySelectedIsRoutedToASubject.
                RoutingDomainViewModel[] selected = SelectedDomains.Where(SelectedAnyIsRouted).ToArray();

                if (selected.Length == 0)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "DoUnmakeSelectedRoutesToSubjects: No domains routed to {0} are selected", _valuesMap);
                    return false;
                }

                // It sends Clear rather than Delete, narrowed to the most nested routing domains
                // of the chosen view models.
                RoutableDomainsQuery.ClearBuilder(new RoutingValueEventArgs
                {
                    Request = RoutingRequest.MakeRoutesToSubject,
                    Operations = Operations.Clear,
                    Subjects = _valuesMap,
                    Domains = selected.GetMostNestedRoutingDomains().ToArray()
                });

                return true;
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "DoUnmakeSelectedRoutesToSubjects");
            }
        }

        private void ExecuteUnmakeAllRoutesToSubjects(object parameter)
        {
            DoUnmakeAllRoutesToSubjects();
        }

        private bool CanUnmakeAllRoutesToSubjects(object parameter)
        {
            return AnyIsRoutedToASubject;
        }

        /// <summary>
        /// It scans the whole tree regardless of selection and removes routes to the current
        /// subjects with a Delete over the most nested domains of every domain whose subject is
        /// routed.
        /// </summary>
        protected bool DoUnmakeAllRoutesToSubjects()
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "DoUnmakeAllRoutesToSubjects");

            try
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "DoUnmakeAllRoutesToSubjects: {0}", _valuesMap);

                RoutingDomainViewModel[] routed = Domains.Where(KnownSubjectIsRouted).ToArray();

                if (routed.Length == 0)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "DoUnmakeAllRoutesToSubjects: No known domains routed to/from {0}", _valuesMap);
                    return false;
                }

                RoutableDomainsQuery.ClearBuilder(new RoutingValueEventArgs
                {
                    Request = RoutingRequest.MakeRoutesToSubject,
                    Operations = Operations.Delete,
                    Subjects = _valuesMap,
                    Domains = routed.GetMostNestedRoutingDomains().ToArray()
                });

                return true;
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "DoUnmakeAllRoutesToSubjects");
            }
        }

        private void ExecuteUnmakeAllRoutesToSelected(object parameter)
        {
            DoUnmakeAllRoutesToSelected();
        }

        private bool CanUnmakeAllRoutesToSelected(object parameter)
        {
            return AnySelectedIsRoutedToAnything;
        }

        /// <summary>
        /// Only one domain is affected: the last selected one in tree order that has any route.
        /// That domain's most nested wrapped domain is sent as a Delete with no Subjects, so the
        /// request does not carry the subject map.
        /// </summary>
        protected bool DoUnmakeAllRoutesToSelected()
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "DoUnmakeAllRoutesToSelected");

            try
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "DoUnmakeAllRoutesToSelected: {0}", _valuesMap);

                RoutingDomainViewModel last = SelectedDomains.LastOrDefault(IsSuitableForUnmakeAll);

                if (last == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "DoUnmakeAllRoutesToSelected: Nothing suitable selected");
                    return false;
                }

                RoutableDomainsQuery.ClearBuilder(new RoutingValueEventArgs
                {
                    Request = RoutingRequest.MakeRoutesToSubject,
                    Operations = Operations.Delete,
                    Domains = new[]
                    {
                        last.MostNestedWrappedDomain
                    }
                });

                return true;
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "DoUnmakeAllRoutesToSelected");
            }
        }

        /// <summary>
        /// The static predicates below are passed as method groups to LINQ queries. Several of them
        /// read the same property under different names, so that each query names its own purpose.
        /// </summary>
        private static bool DomainSubjectIsRouted(RoutingDomainViewModel domain)
        {
            return domain.SubjectIsRouted;
        }

        private static bool DomainAnyIsRouted(RoutingDomainViewModel domain)
        {
            return domain.AnyIsRouted;
        }

        private static bool IsRoutedButSubjectNotRoutable(RoutingDomainViewModel domain)
        {
            return domain.AnyIsRouted && !domain.SubjectIsRoutable;
        }

        private static bool IsSubjectRoutableButNotRouted(RoutingDomainViewModel domain)
        {
            return domain.SubjectIsRoutableButNotRouted();
        }

        private static bool SelectedSubjectIsRouted(RoutingDomainViewModel domain)
        {
            return domain.SubjectIsRouted;
        }

        private static IEnumerable<RoutingDomain> GetWrappedDomains(RoutingDomainViewModel domain)
        {
            return domain.WrappedDomains;
        }

        private static bool DomainSubjectIsRoutable(RoutingDomain domain)
        {
            return domain.SubjectIsRoutable;
        }

        /// <summary>
        /// Used to reach every domain under a candidate so the exhaustive check can require all of
        /// them to be unrouted.
        /// </summary>
        private static IEnumerable<RoutingDomain> FlattenDomain(RoutingDomain domain)
        {
            return domain.SearchServer();
        }

        private static bool DomainIsNotRouted(RoutingDomain domain)
        {
            return !domain.AnyIsRouted;
        }

        private static bool SelectedAnyIsRouted(RoutingDomainViewModel domain)
        {
            return domain.AnyIsRouted;
        }

        private static bool KnownSubjectIsRouted(RoutingDomainViewModel domain)
        {
            return domain.SubjectIsRouted;
        }

        private static bool IsSuitableForUnmakeAll(RoutingDomainViewModel domain)
        {
            return domain.AnyIsRouted;
        }
    }
}
