using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.ViewModels.Selection;
using PRIRORA.Routing.ViewModels.ResultPicking;

namespace PRIRORA.Routing.ViewModels.MelleNor
{
    public class XySubjectRoutingViewModel : SubjectRoutingViewModel, ManualRoutingViewModel.IProvidesQueryResults
    {
        public XySubjectRoutingViewModel(QueryResultsMelleNorViewModel queryResults, IServiceClientContextProvider contextProvider)
            : base(queryResults, contextProvider)
        {
            SubjectIoStyle = IoStyle.InputIo;

            AllQueryResults = emptyResults;
            SelectedQueryResultsRange = emptyResults;

            AddChildren(RoutableDomainsQuery = new XyDataRoutableDomainsQueryViewModel(queryResults),
                        Router = new ManualRoutingViewModel(this, contextProvider));

            RoutableDomainsQuery.RefreshedIsSessionBusy += RoutableDomainsQuery_RefreshedIsSessionBusy;
            ((XyDataRoutableDomainsQueryViewModel)RoutableDomainsQuery).FinishedRefreshingResults += SortActivityAndAddCommand;
        }

        public event EventHandler FinishedRefreshingResults;

        void SortActivityAndAddCommand(object sender, EventArgs e)
        {
            FinishedRefreshingResults?.Invoke(this, EventArgs.Empty);
        }

        public IoStyle SubjectIoStyle { get; }

        public AddressedSubject[] AddressedSubjects { get; set; }
        protected override SubjectCollection GetSubjects()
        {
            if (AddressedSubjects == null)
            {
                return new SubjectCollection((Subject)null, SubjectIoStyle);
            }

            if (AddressedSubjects.Length > 1)
            {
                return new SubjectCollection(AddressedSubjects, SubjectIoStyle, SubjectStyle.AddressedOrSuperior);
            }

            if (AddressedSubjects.Length == 0)
            {
                return SubjectCollection.Empty;
            }

            return new SubjectCollection(AddressedSubjects[0], SubjectIoStyle);
        }

        public void RunQueries()
        {
            if (SubjectIoStyle != IoStyle.None && AddressedSubjects != null)
            {
                ReRunQueries();
            }
            else
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Insufficient arguments to run queries.");
            }
        }

        public void StopQuery()
        {
            RoutableDomainsQuery.Clear();
        }

        public IEnumerable<RoutingQueryResultViewModel> AllQueryResults { get; }
        public IEnumerable<RoutingQueryResultViewModel> SelectedQueryResults => SelectedResults;
        public IEnumerable<RoutingQueryResultViewModel> SelectedQueryResultsRange { get; }

        public IEnumerable<RoutingQueryResult> GetQueryResultsForRouting(bool exhaustive)
        {
            var options = new ResultPicking.PickResultsOptions(exhaustive,
                                                               /*considerGoodRoutes*/true,
                                                               /*wrapQueryResults*/false);

            IPicksQueryResults nodeTypeDriveConverter = new global::Routing.ViewModels.NodeTypeDriveConverter(SelectedResults);
            return nodeTypeDriveConverter.PickResults(options);
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("XySubjectRoutingViewModel");

        static readonly RoutingQueryResultViewModel[] emptyResults = Array.Empty<RoutingQueryResultViewModel>();
    }
}
