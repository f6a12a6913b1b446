using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.MelleNor;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.MelleNor.ViewModels.Live
{
    /// <summary>
    /// The XY routing page among the front panel's data root's children (written from its callers,
    /// 109's data root and 258's grid control). The source and destination options query the
    /// routable domains of each I/O style with no subject; the channels of the source domain picked
    /// are queried for the domains they can be routed with, and their results for the channels of
    /// the destination domain picked are the grid's cells (sources in columns, destinations in
    /// rows), shown a window of <see cref="MelleNorGridProperties.MaxVisibleColumns"/> by
    /// <see cref="MelleNorGridProperties.MaxVisibleRows"/> at a time. Toggled cells wait as pending
    /// changes until applied through the manual routing service.
    /// </summary>
    public class MelleNorViewModel : ContainerViewModel
    {
        /// <summary>
        /// The shapes of a range of cells the grid selects at once.
        /// </summary>
        public enum RangeSelect
        {
            Column,
            DiagonalUp
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MelleNorViewModel");

        private readonly QueryResultsMelleNorViewModel queryResults = new QueryResultsMelleNorViewModel();

        private readonly RoutableDomainsQueryViewModel sourcesQuery;

        private readonly ManualRoutingClient router;

        private RoutingQueryResultViewModel[] sources = new RoutingQueryResultViewModel[0];

        private List<RoutingQueryResultViewModel> destinations = new List<RoutingQueryResultViewModel>();

        public MelleNorViewModel()
            : this(new ServiceClientContextProvider("MelleNor"))
        {
        }

        public MelleNorViewModel(IServiceClientContextProvider contextProvider)
        {
            GridProperties = new MelleNorGridProperties();
            LabelManager = new MelleNorLabelManager();
            RoutingGridData = new MelleNorGridViewModel(queryResults, LabelManager, GridProperties);
            SourceOptions = new NoSubjectsRoutableQueryViewModel(IoStyle.Source, new ResultsRefresher(), contextProvider);
            DestinationOptions = new NoSubjectsRoutableQueryViewModel(IoStyle.Destination, new ResultsRefresher(), contextProvider);
            sourcesQuery = new RoutableDomainsQueryViewModel(new ResultsRefresher(), contextProvider);
            sourcesQuery.PropertyChanged += OnSourcesQueryPropertyChanged;
            router = new ManualRoutingClient(contextProvider);
            AddChildren(RoutingGridData);
        }

        public MelleNorGridProperties GridProperties { get; private set; }

        /// <summary>
        /// The cells and headers of the visible window.
        /// </summary>
        public MelleNorGridViewModel RoutingGridData { get; private set; }

        public MelleNorLabelManager LabelManager { get; private set; }

        public NoSubjectsRoutableQueryViewModel SourceOptions { get; private set; }

        public NoSubjectsRoutableQueryViewModel DestinationOptions { get; private set; }

        public IEnumerable<XyRoutableDomainsViewModel> SourceTree
        {
            get { return SourceOptions.Tree; }
        }

        public IEnumerable<XyRoutableDomainsViewModel> DestinationTree
        {
            get { return DestinationOptions.Tree; }
        }

        /// <summary>
        /// The cell last selected.
        /// </summary>
        public MelleNorDestination SelectedMelleNorDestination { get; set; }

        /// <summary>
        /// The routes of the grid line or column heading in focus: what it is and its I/O style.
        /// </summary>
        public string RoutedQuerySubject { get; private set; }

        public IoStyle RoutedQuerySubjectIoStyle { get; private set; }

        /// <summary>
        /// The domains routed with the cell last asked about (the grid's routed domains view).
        /// </summary>
        public RoutedDomainsQueryViewModel RoutedDomainsQuery { get; private set; }

        /// <summary>
        /// Connects the queries and the router to their services.
        /// </summary>
        public override void Load()
        {
            base.Load();
            SourceOptions.Load();
            DestinationOptions.Load();
            sourcesQuery.Load();
            router.Load();
        }

        /// <summary>
        /// While the grid is shown its queries run; hidden, they stop.
        /// </summary>
        public void AllowRefresh(bool allow)
        {
            if (allow)
            {
                RefreshAll();
            }
            else
            {
                SourceOptions.Stop();
                DestinationOptions.Stop();
                sourcesQuery.Stop();
            }
        }

        /// <summary>
        /// Queries the source and destination domains again and then the grid.
        /// </summary>
        public void RefreshAll()
        {
            SourceOptions.Run();
            DestinationOptions.Run();
            UpdateGrid();
        }

        /// <summary>
        /// Queries the channels of the source domain picked; the grid is rebuilt from the results.
        /// </summary>
        public void UpdateGrid()
        {
            var sourceDomain = SourceOptions.SelectedRoutableDomain;
            sources = sourceDomain == null ? new RoutingQueryResultViewModel[0] : sourceDomain.Channels.ToArray();
            GridProperties.FirstVisibleColumn = 0;
            GridProperties.FirstVisibleRow = 0;

            if (sources.Length == 0)
            {
                sourcesQuery.Stop();
                BuildGrid(new List<List<RoutingQueryResultViewModel>>());
                return;
            }

            var subjects = sources.Select(source => (Subject)new AddressedSubject(source.MostNestedWrappedQueryResult.AddressString));
            if (!sourcesQuery.Run(new SubjectCollection(subjects, IoStyle.Source, SubjectStyle.Selection)))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "UpdateGrid: the routing query service is not available.");
            }
        }

        /// <summary>
        /// Moves the visible window a page in the direction, kept within the sources and destinations.
        /// </summary>
        public void PageTable(PageDirection direction)
        {
            int columns = 0, rows = 0;
            switch (direction)
            {
                case PageDirection.Up: rows = -1; break;
                case PageDirection.Down: rows = 1; break;
                case PageDirection.Left: columns = -1; break;
                case PageDirection.Right: columns = 1; break;
                case PageDirection.UpLeft: rows = -1; columns = -1; break;
                case PageDirection.UpRight: rows = -1; columns = 1; break;
                case PageDirection.DownLeft: rows = 1; columns = -1; break;
                case PageDirection.DownRight: rows = 1; columns = 1; break;
            }

            GridProperties.FirstVisibleColumn = PageStart(GridProperties.FirstVisibleColumn, columns * MelleNorGridProperties.MaxVisibleColumns, GridProperties.SourceCount);
            GridProperties.FirstVisibleRow = PageStart(GridProperties.FirstVisibleRow, rows * MelleNorGridProperties.MaxVisibleRows, GridProperties.DestinationCount);
            RoutingGridData.UpdateData();
        }

        private static int PageStart(int first, int step, int count)
        {
            var start = first + step;
            if (start >= count)
            {
                return first;
            }

            return Math.Max(0, start);
        }

        public void SetSelectedColumn(int column, bool isSelected)
        {
            foreach (var destination in queryResults.AllDestinations.Where(destination => destination.ColumnAddress == column))
            {
                destination.IsSelected = isSelected;
            }
        }

        public void SetSelectedRow(int row, bool isSelected)
        {
            foreach (var destination in queryResults.AllDestinations.Where(destination => destination.RowAddress == row))
            {
                destination.IsSelected = isSelected;
            }
        }

        public void SetRangeSelectAvailable(MelleNorDestination destination, bool available)
        {
            destination.IsRangeSelectAvailable = available;
        }

        /// <summary>
        /// Asks for a change of the route of every cell from one cell to the other: down a column, or
        /// along the diagonal where both columns and rows step by one.
        /// </summary>
        public void SetRangeSelect(RangeSelect range, MelleNorDestination from, MelleNorDestination to)
        {
            var rowStep = Math.Sign(to.RowAddress - from.RowAddress);
            var columnStep = range == RangeSelect.Column ? 0 : Math.Sign(to.ColumnAddress - from.ColumnAddress);
            var count = Math.Abs(to.RowAddress - from.RowAddress);
            for (var i = 0; i <= count; i++)
            {
                RequestChange(from.ColumnAddress + i * columnStep, from.RowAddress + i * rowStep);
            }
        }

        /// <summary>
        /// Asks for a change of the route of the cell and of each cell down the diagonal from it, one
        /// source to one destination, as far as the grid goes.
        /// </summary>
        public void DoOneToOneRouting(MelleNorDestination from)
        {
            for (var i = 0; from.ColumnAddress + i < GridProperties.SourceCount && from.RowAddress + i < GridProperties.DestinationCount; i++)
            {
                RequestChange(from.ColumnAddress + i, from.RowAddress + i);
            }
        }

        private void RequestChange(int column, int row)
        {
            var destination = queryResults.QueryResults[column][row];
            if (!destination.IsChangeRequested)
            {
                destination.OnToggleRequested();
            }
        }

        public bool AnyPendingInRow(MelleNorDestination destination)
        {
            return queryResults.AllDestinations.Any(cell => cell.RowAddress == destination.RowAddress && cell.IsChangeRequested);
        }

        public void ClearPending()
        {
            foreach (var destination in queryResults.AllDestinations)
            {
                destination.IsChangeRequested = false;
            }
        }

        /// <summary>
        /// Makes the pending routes and clears the pending routed ones, source by source, then clears
        /// the pending changes.
        /// </summary>
        public void ApplyRouting()
        {
            foreach (var column in queryResults.QueryResults)
            {
                var pending = column.Where(destination => destination.IsChangeRequested).ToArray();
                if (pending.Length == 0)
                {
                    continue;
                }

                var sessionId = pending[0].ColumnAddress + 1;
                if (!router.StartSession(sources[pending[0].ColumnAddress], sessionId))
                {
                    continue;
                }

                var toMake = Addresses(pending.Where(destination => !destination.IsRouted).Select(destination => destination.RoutingQueryResult));
                var toClear = Addresses(pending.Where(destination => destination.IsRouted).Select(destination => destination.RoutingQueryResult));
                if (toMake.Length > 0)
                {
                    router.MakeRoutes(toMake, sessionId);
                }
                if (toClear.Length > 0)
                {
                    router.UnmakeSubjectRoutes(toClear, sessionId);
                }
            }

            ClearPending();
        }

        /// <summary>
        /// Clears every route of the grid's sources.
        /// </summary>
        public void ClearRoutesFromSourceType()
        {
            for (var i = 0; i < sources.Length; i++)
            {
                if (router.StartSession(sources[i], i + 1))
                {
                    router.UnmakeAllSubjectRoutes(i + 1);
                }
            }
        }

        /// <summary>
        /// Clears every route to the grid's destinations.
        /// </summary>
        public void ClearRoutesToDestinationType()
        {
            if (sources.Length == 0 || destinations.Count == 0)
            {
                return;
            }

            if (router.StartSession(sources[0], 1))
            {
                router.UnmakeRoutes(Addresses(destinations), 1);
            }
        }

        /// <summary>
        /// Queries the domains routed with the cell's destination.
        /// </summary>
        public void RunRoutedDomainsQuery(MelleNorDestination destination)
        {
            if (RoutedDomainsQuery == null)
            {
                RoutedDomainsQuery = new RoutedDomainsQueryViewModel(new ServiceClientContextProvider("MelleNor"));
                RoutedDomainsQuery.Load();
                OnPropertyChanged("RoutedDomainsQuery");
            }

            RoutedDomainsQuery.Run(destination.RoutingQueryResult, IoStyle.Destination);
        }

        public void BuildRoutedQuerySubjectDisplay(string subject, IoStyle ioStyle)
        {
            RoutedQuerySubject = subject;
            RoutedQuerySubjectIoStyle = ioStyle;
            OnPropertyChanged("RoutedQuerySubject");
        }

        public void ClearRoutedQueryStrings()
        {
            RoutedQuerySubject = null;
            RoutedQuerySubjectIoStyle = IoStyle.None;
            OnPropertyChanged("RoutedQuerySubject");
        }

        private void OnSourcesQueryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FilteredResults")
            {
                BuildGrid(sourcesQuery.FilteredResults);
            }
        }

        /// <summary>
        /// Makes the cells of each source's results for the channels of the destination domain picked
        /// (every routable channel when none is), the labels and the visible window.
        /// </summary>
        private void BuildGrid(List<List<RoutingQueryResultViewModel>> resultsOfSources)
        {
            var destinationDomain = DestinationOptions.SelectedRoutableDomain;
            var destinationsOfSources = resultsOfSources.Take(sources.Length)
                .Select(results => (IList<RoutingQueryResultViewModel>)DestinationsIn(results, destinationDomain).ToList())
                .ToList();

            destinations = queryResults.SetResults(destinationsOfSources);
            GridProperties.SourceCount = destinationsOfSources.Count;
            GridProperties.DestinationCount = destinations.Count;
            LabelManager.SetLabels(
                sources.Take(destinationsOfSources.Count).Select(source => source.MostNestedWrappedQueryResult.DisplayName),
                destinations.Select((destination, row) => new MelleNorDestinationLabel(destination.MostNestedWrappedQueryResult.DisplayName, queryResults.QueryResults.Select(column => column[row]).ToArray())));
            RoutingGridData.UpdateData();
        }

        private static IEnumerable<RoutingQueryResultViewModel> DestinationsIn(IEnumerable<RoutingQueryResultViewModel> results, XyRoutableDomainsLeafViewModel domain)
        {
            var all = results.SelectMany(Traverse).ToList();
            if (domain == null)
            {
                return all.Where(result => !result.Any());
            }

            var address = domain.Domain.MostNestedWrappedQueryResult.AddressString;
            var found = all.FirstOrDefault(result => result.MostNestedWrappedQueryResult.AddressString == address);
            if (found == null)
            {
                return Enumerable.Empty<RoutingQueryResultViewModel>();
            }

            return found.Any() ? found.Where(child => !child.IsHidden) : new[] { found };
        }

        private static IEnumerable<RoutingQueryResultViewModel> Traverse(RoutingQueryResultViewModel result)
        {
            return new[] { result }.Concat(result.SelectMany(Traverse));
        }

        private static Address[] Addresses(IEnumerable<RoutingQueryResultViewModel> results)
        {
            return results.Select(result => Address.Parse(result.MostNestedWrappedQueryResult.AddressString)).ToArray();
        }

        /// <summary>
        /// Puts the refreshed result trees in the place of those they refresh.
        /// </summary>
        private sealed class ResultsRefresher : RoutableQueryRefresher
        {
            public override void HandleRefresh(SubjectAndQueryResults[] subjectAndQueryResults, List<List<RoutingQueryResultViewModel>> unfilteredResults, List<List<RoutingQueryResultViewModel>> filteredResults)
            {
                if (!ValidateArguments(subjectAndQueryResults, unfilteredResults, filteredResults))
                {
                    return;
                }

                for (var index = 0; index < subjectAndQueryResults.Length; index++)
                {
                    foreach (var queryResult in subjectAndQueryResults[index].QueryResults ?? new RoutingQueryResult[0])
                    {
                        var refreshed = new RoutingQueryResultViewModel(queryResult);
                        Replace(unfilteredResults[index], queryResult, refreshed);
                        Replace(filteredResults[index], queryResult, refreshed.IsHidden ? null : refreshed);
                    }
                }
            }

            private static void Replace(List<RoutingQueryResultViewModel> results, RoutingQueryResult queryResult, RoutingQueryResultViewModel refreshed)
            {
                var address = (refreshed ?? new RoutingQueryResultViewModel(queryResult)).MostNestedWrappedQueryResult.AddressString;
                var index = results.FindIndex(result => result.MostNestedWrappedQueryResult.AddressString == address);
                if (index >= 0)
                {
                    results.RemoveAt(index);
                }
                else
                {
                    index = results.Count;
                }

                if (refreshed != null)
                {
                    results.Insert(index, refreshed);
                }
            }
        }

        /// <summary>
        /// Client of the manual routing service: a session per source makes and clears its routes.
        /// </summary>
        private sealed class ManualRoutingClient : ServiceClientViewModel<IManualRoutingService, IRoutingServiceCallback>
        {
            private readonly IServiceClientContextProvider contextProvider;

            public ManualRoutingClient(IServiceClientContextProvider contextProvider)
                : base(trace)
            {
                this.contextProvider = contextProvider;
            }

            public override void Load()
            {
                base.Load();
                ConnectToService(new RoutingServiceCallback(), contextProvider.GetServiceClientContext(typeof(MelleNorViewModel).ToString()));
            }

            public bool StartSession(RoutingQueryResultViewModel source, int sessionId)
            {
                var started = false;
                var subjects = new SubjectCollection(new AddressedSubject(source.MostNestedWrappedQueryResult.AddressString), IoStyle.Source);
                return AccessService(service => started = service.StartSession(subjects, sessionId)) && started;
            }

            public bool MakeRoutes(Address[] addresses, int sessionId)
            {
                var made = false;
                return AccessService(service => made = service.MakeRoutes(addresses, false, sessionId)) && made;
            }

            public void UnmakeSubjectRoutes(Address[] addresses, int sessionId)
            {
                AccessService(service => service.UnmakeSubjectRoutes(addresses, sessionId));
            }

            public void UnmakeAllSubjectRoutes(int sessionId)
            {
                AccessService(service => service.UnmakeAllSubjectRoutes(sessionId));
            }

            public void UnmakeRoutes(Address[] addresses, int sessionId)
            {
                AccessService(service => service.UnmakeRoutes(addresses, sessionId));
            }
        }

        private sealed class RoutingServiceCallback : ServiceCallback<IManualRoutingService>, IRoutingServiceCallback
        {
            public void ProcessMessage(MsgEventArgs message)
            {
            }
        }
    }
}
