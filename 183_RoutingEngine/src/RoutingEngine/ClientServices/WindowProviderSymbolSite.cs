using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Represents a manual-routing query session.
    /// </summary>
    internal sealed class WindowProviderSymbolSite : DirectorySiteSymbolSite
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowProviderSymbolSite"/> class.
        /// </summary>
        /// <param name="context">The context to use for the query.</param>
        /// <param name="traceSourceId">The trace-source id to use by default.</param>
        /// <param name="subjectsMapper">The subjects-mapper to use to map given subjects to domains.</param>
        /// <param name="subjectFilters">1 or more names of <see cref="PRIRORA.Routing.Remote.Subject.Name"/>s 
        /// that this session should use to filter the routables it queries for; may be null or empty to not filter
        /// by <see cref="PRIRORA.Routing.Remote.Subject.Name"/>.</param>
        internal WindowProviderSymbolSite(ISessionContext context, int traceSourceId,
            SubjectsToDomainsMapper subjectsMapper, ISpecifiesGroupNames subjectFilters)
            : base(context, traceSourceId, subjectsMapper)
        {
            PriroraAssert.Assert(context != null, "context != null");
            PriroraAssert.Assert(subjectsMapper != null, "subjectsMapper != null");
            mGroupNameSpecifier = subjectFilters;
        }

        #endregion

        #region Fields

        private readonly ISpecifiesGroupNames mGroupNameSpecifier;

        #endregion

        #region Static methods and fields

        private static readonly object sSessionsLock = new object();
        /// <summary>
        /// Guarded by sSessionsLock. Sessions are added on Begin and removed on End.
        /// </summary>
        private static readonly Dictionary<int, WindowProviderSymbolSite> sSessions = new Dictionary<int, WindowProviderSymbolSite>();

        /// <summary>
        /// Gets a dictionary of currently opened sessions, mapping session id to the session's subjects.
        /// </summary>
        internal static Dictionary<int, SubjectCollection> CheckSelectionAndSaveStream
        {
            get
            {
                Dictionary<int, SubjectCollection> activeSubjects = new Dictionary<int, SubjectCollection>();
                lock (sSessionsLock)
                {
                    foreach (KeyValuePair<int, WindowProviderSymbolSite> pair in sSessions)
                    {
                        // A session that is registered but not yet begun, or whose base Begin
                        // failed, may map to null subjects here.
                        activeSubjects[pair.Key] = pair.Value.InputSubjects;
                    }
                }

                return activeSubjects;
            }
        }

        #endregion

        #region Methods

        protected override List<SubjectAndQueryResults> NavigateActivatorAndSaveStream(IEnumerable<Route> routes, out List<SubjectAndQueryResults> secondaryResults)
        {
            return UncheckOptionsAndSaveStream(routes, true, out secondaryResults);
        }

        protected override List<SubjectAndQueryResults> ConnectDeploymentAndSaveStream(IEnumerable<Route> routes, out List<SubjectAndQueryResults> secondaryResults)
        {
            return UncheckOptionsAndSaveStream(routes, false, out secondaryResults);
        }

        /// <summary>
        /// Works out the per-subject result changes for the given routes. The primary list feeds
        /// the returned results, and the secondary list feeds secondaryResults. Assumes
        /// LastQueryResults is non-null. Subjects are processed in parallel, so the order of the
        /// output lists is not fixed.
        /// </summary>
        private List<SubjectAndQueryResults> UncheckOptionsAndSaveStream(IEnumerable<Route> routes, bool useNavigation, out List<SubjectAndQueryResults> secondaryResults)
        {
            Dictionary<Subject, DialogSetSymbolSite> queryResultBySubject = LastQueryResults.ChangeMemory;
            List<SubjectAndQueryResults> primaryResults = new List<SubjectAndQueryResults>(queryResultBySubject.Count);
            List<SubjectAndQueryResults> vectorResults = new List<SubjectAndQueryResults>(queryResultBySubject.Count);

            #region " *** local helpers *** "

            void compileSubjectResults(KeyValuePair<Subject, DialogSetSymbolSite> entry)
            {
                Subject activeSubject = entry.Key;
                ulong setId = entry.Value.Id;
                List<RoutingQueryResult> secondaryClassResults = new List<RoutingQueryResult>();
                List<RoutingQueryResult> vectorContentResults = new List<RoutingQueryResult>();
                // A null subject key contributes nothing.
                if (activeSubject == null)
                {
                    return;

                }
                Domain domain = SubjectDomainMap?.GetDomain(activeSubject);
                if (useNavigation)
                {
                    if (domain != null)
                    {
                        foreach (Route route in routes)
                        {
                            secondaryClassResults.AddRange(entry.Value.NavigateDomain(route,
                                                                                                    domain));
                            vectorContentResults.AddRange(entry.Value.RebuildPartition(route,
                                                                                                    domain));
                        }
                    }
                    else
                    {
                        #region " Null domain - remove following query result "
                        foreach (Route route in routes)
                        {
                            secondaryClassResults.AddRange(entry.Value.CleanProcess(route));
                        }
                        #endregion
                    }
                }
                else
                {
                    if (domain != null)
                    {
                        foreach (Route route in routes)
                        {
                            secondaryClassResults.AddRange(entry.Value.BatchBuildComponent(route,
                                                                                                         domain));
                            vectorContentResults.AddRange(entry.Value.JoinEditor(route,
                                                                                               domain));
                        }
                    }
                    else
                    {
                        #region " Null domain - remove following query result "
                        foreach (Route route in routes)
                        {
                            secondaryClassResults.AddRange(entry.Value.CloseProject(route));
                        }
                        #endregion
                    }
                }
                // Only subjects that actually changed are reported. The locks are needed because
                // Parallel.ForEach calls this helper from several threads.
                if (secondaryClassResults.Count != 0)
                {
                    lock (primaryResults)
                    {
                        primaryResults.Add(new SubjectAndQueryResults(activeSubject, secondaryClassResults.ToArray(), setId));
                    }
                }
                if (vectorContentResults.Count != 0)
                {
                    lock (vectorResults)
                    {
                        vectorResults.Add(new SubjectAndQueryResults(activeSubject, vectorContentResults.ToArray(), setId));
                    }
                }
            }

            #endregion

            Parallel.ForEach(queryResultBySubject, compileSubjectResults);
            // A copy is handed out, so the caller does not share the list that was filled in the
            // loop.
            secondaryResults = new List<SubjectAndQueryResults>(vectorResults);
            return primaryResults;
        }

        protected override Query NavigateClientAndSaveStream(QuerySubjects querySubjects)
        {
            ManualRoutablesQuery query = new ManualRoutablesQuery(querySubjects, Context.RoutingContext)
            {
                GroupingMode = GroupingMode,
                Filters =
                {
                    GroupNames = mGroupNameSpecifier?.GroupNames == null
                                    ? new HashSet<string>()
                                    : new HashSet<string>(mGroupNameSpecifier.GroupNames),
                    AddressingScope = AddressingScope,
                    LayerFilter = Layers, TagFilters = TagFilters
                }
            };

            // A signals value of zero leaves CarriedSignals at the query's default.
            if (Signals != 0)
            {
                query.Filters.CarriedSignals = Signals;
            }

            return query;
        }

        public override bool OpenWindowAndSaveStream(SubjectCollection subjects)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ManualRoutingQuerySession.Begin");

            // The session is registered before the base Begin runs. If Begin returns false, the
            // entry still stays until End.
            lock (sSessionsLock)
            {
                sSessions[Id] = this;
            }

            return base.OpenWindowAndSaveStream(subjects);
        }

        public override void IncreaseMenuAndSaveStream()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ManualRoutingQuerySession.End");
            lock (sSessionsLock)
            {
                // Removing an absent Id is a no-op, so calling End more than once is harmless
                // here.
                sSessions.Remove(Id);
            }

            base.IncreaseMenuAndSaveStream();
        }

        #endregion
    }
}
