/*
 * Fills routing details into path export data by running one routing query and blocking until its
 * results arrive. GetRoutingInfoForExportData clears the subject map and groups every route leg of
 * every path under a RoutingSubject built from the path's regularity and display index and the
 * leg's input routing point. It then runs a single query over the distinct subjects and waits up
 * to five seconds on an event. BuildResults, the override that receives the query results, passes
 * each subject's results and its grouped legs to RoutingQueryResultReader, which writes into the
 * legs, and then sets the event. The lock serialises callers, because the subject map and the
 * event are shared between calls.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Threading;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using InputRouteInfo = PRIRORA.NetworkTypes.PathExportData.InputRouteInfo;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    public class ExportDataRoutingQueryViewModel : QueryViewModel<IRoutesQueryService>
    {       
        /// <summary>
        /// Legs that share a subject collect in insertion order, and the reader later pairs them
        /// with that subject's results by position.
        /// </summary>
        private readonly Dictionary<RoutingSubject, List<InputRouteInfo>> _queries = new Dictionary<RoutingSubject, List<InputRouteInfo>>();

        /// <summary>
        /// Starts unsignalled and is set once per delivered result batch. Because it is auto-reset,
        /// it releases a single wait and then clears.
        /// </summary>
        readonly AutoResetEvent _doneEvent = new AutoResetEvent(false);

        /// <summary>
        /// Milliseconds passed to WaitOne.
        /// </summary>
        private const int DefaultTimeOut = 5000;
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("RoutingQueryViewModel", SourceLevels.Warning, true, false);

        protected override TraceSource Trace
        {
            get
            {
                return _trace;
            }
        }

        readonly object _lockObject = new object();

        readonly RoutingQueryResultReader RoutingQueryResultReader = null;

        public ExportDataRoutingQueryViewModel()
            : base()
        {
            RoutingQueryResultReader = new RoutingQueryResultReader(_trace);
        }

        /// <summary>
        /// Returns true only when BuildResults signalled within the timeout. It returns false for
        /// null or empty input, on timeout, or after any exception. A true result does not mean
        /// every leg was filled, since the event is also set when results are null. The finally
        /// block stops the service session on every path, including empty input.
        /// </summary>
        public bool GetRoutingInfoForExportData(List<PathExportData> pathDataList)
        {
            var gotResult = false;
            try
            {
                lock (_lockObject)
                {
                    ClearQuery();
                    // Clears a signal left by a late BuildResults from an earlier timed-out call.
                    // Without it, the wait below would return at once with stale data.
                    _doneEvent.Reset();

                    if ((pathDataList != null) && (pathDataList.Count > 0))
                    {
                        RunQueryFromInputRoutInfoData(pathDataList);

                        // BuildResults does not take _lockObject, so it can signal while this
                        // thread holds the lock and waits.
                        gotResult = _doneEvent.WaitOne(DefaultTimeOut);
                        if (!gotResult)
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0, "GetRoutingInfoForExportData: did not receive a query result in time!");
                        }
                    }
                    else
                    {
                        Trace.TraceEvent(TraceEventType.Warning, 0, "GetRoutingInfoForExportData: no path list data supplied");
                    }
              
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "GetRoutingInfoForExportData threw {0}",ex);
            }
            finally
            {
                this.AccessService(SvcCmd);
            }

            return gotResult;
        }

        private void RunQueryFromInputRoutInfoData(IEnumerable<PathExportData> pathDataList)
        {
            RoutingSubject _currentSbj;
            foreach (var pathData in pathDataList)
            {
                foreach (var routeInfo in pathData.RouteInfo)
                {
                    // Several legs that map to an equal subject end up in one list, in the order
                    // they are met.
                    _currentSbj = new RoutingSubject(pathData.Regularity, pathData.DisplayIndex, routeInfo.InputRoutingPoint, IoStyle.Input);
                    AddRouteInfoQueryToQueries(_currentSbj, routeInfo);
                }
            }
            
            // Run receives only the distinct subjects. The legs stay in _queries so that results
            // can be matched back to them.
            Run(new SubjectCollection(_queries.Keys, IoStyle.Input, SubjectStyle.FlattenedPaths, 0, false));

            Trace.TraceEvent(TraceEventType.Information, 0, "RunQuery called with {0} collection count", _queries.Keys.Count);
        }

        private void AddRouteInfoQueryToQueries(RoutingSubject routingSubject, InputRouteInfo pathData)
        {
            if (!_queries.ContainsKey(routingSubject))
            {
                _queries[routingSubject] = new List<InputRouteInfo>();
            }
            _queries[routingSubject].Add(pathData);
        }

        /// <summary>
        /// Sets the event even when results are null, so the waiting caller returns promptly
        /// instead of timing out.
        /// </summary>
        protected override void BuildResults(SubjectCollection subjects, SubjectAndQueryResults[] subjectAndQueryResults)
        {
            if (subjectAndQueryResults != null)
            {
                PopulateRouteInfoValuesWithResults(subjectAndQueryResults);
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "BuildResults: subjectAndQueryResults was null");
            }

            _doneEvent.Set();
        }

        private void PopulateRouteInfoValuesWithResults(IEnumerable<SubjectAndQueryResults> subjectAndQueryResults)
        {
            if (_queries.Count > 0)
            {
                foreach (var subjectAndQueryResult in subjectAndQueryResults)
                {
                    // If this cast fails, the exception leaves BuildResults before _doneEvent.Set,
                    // so the caller only returns after the timeout.
                    var sbj = subjectAndQueryResult.Subject as RoutingSubject;
                    if (sbj == null)
                    {
                        throw new
                             InvalidCastException("This routing query subject is not a RoutingSubject");
                    }
                    
                    // A subject missing from the map is logged and skipped, and the remaining
                    // results are still processed.
                    if (_queries.ContainsKey(sbj))
                    {
                        RoutingQueryResultReader.ParseResult(subjectAndQueryResult, _queries[sbj]);
                    }
                    else
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "PopulateRouteInfoValuesWithResults could not find the key {0}",sbj);
                    }
                }
            }
            else 
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "PopulateRouteInfoValuesWithResults: there was no RouteInfo map data!");
            }
        }

        protected override void OnConnectedToService()
        {
            base.OnConnectedToService();
            SetResultsGroupingMode(GroupingMode.BySource);
        }

        /// <summary>
        /// Refreshes, removals and subject refreshes are ignored, so only the batch handed to
        /// BuildResults updates the legs.
        /// </summary>
        protected override void RefreshInResults(SubjectAndQueryResults[] refreshedResults)
        {
        }

        protected override void RemoveFromResults(SubjectAndQueryResults[] removedResults)
        {
        }

        protected override void RefreshSubjects(SubjectCollection subjects)
        {
        }

        void ClearQuery()
        {
            _queries.Clear();
        }

        private static void SvcCmd(IRoutesQueryService obj)
        {
            obj.StopSession();
        }
    }
}
