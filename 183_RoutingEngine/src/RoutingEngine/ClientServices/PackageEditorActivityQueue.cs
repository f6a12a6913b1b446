/*
 * Tracks manual routing query sessions and answers their queries, both by building a fresh query
 * and by reading per-subject cached results. While a session is active it is listed in a static
 * table shared by all instances: FormatDeploymentAndFindStore adds it, ExitIconAndFindStore
 * removes it, and SelectOutlineAndFindStore returns a copy of the table. Extract and select
 * requests both go through QueryCachedResults. That method walks every subject queue of the last
 * query in parallel and collects primary and secondary results per subject. ReduceStubAndFindStore
 * builds a ManualRoutablesQuery from the session's grouping, filter and signal settings.
 */
namespace RoutingEngine.ClientServices
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;

    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Querying;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;
    using PRIRORA.UtilsLib;

    #endregion

    /// <summary>
    /// Object passed when a manual route query is executed.
    /// </summary>
    internal sealed class PackageEditorActivityQueue
        : StubCollectionActivityQueue
    {
        #region Public Methods and Operators

        /// <summary>
        /// Only context and subjectsMapper are asserted; groupNameSource is stored as given and may
        /// be null.
        /// </summary>
        internal PackageEditorActivityQueue(
            ISessionContext context,
            int id,
            SubjectsToDomainsMapper
                subjectsMapper,
            ISpecifiesGroupNames groupNameSource)
            : base(context, id,
                subjectsMapper)
        {
            PriroraAssert.Assert(context != null, "context != null");
            PriroraAssert.Assert(subjectsMapper != null, "subjectsMapper != null");
            // A null source is tolerated later, when the query is built: the query then gets an
            // empty group-name set instead.
            groupNamesSource = groupNameSource;
        }

        /// <summary>
        /// Returns a new dictionary, filled while sessionsLock is held, so the caller can enumerate
        /// it without the lock and later Begin/End calls do not change it. It maps each active
        /// session Id to that session's InputSubjects.
        /// </summary>
        internal static Dictionary<int, SubjectCollection>
          SelectOutlineAndFindStore
        {
            get
            {
                Dictionary<int, SubjectCollection> result = new Dictionary<int, SubjectCollection>();
                lock (sessionsLock)
                {
                    foreach (KeyValuePair<int, PackageEditorActivityQueue>
                        entry in activeSessions)
                    {
                        // Keys come from activeSessions, so each Id appears once and the indexer
                        // never replaces an earlier entry.
                        result[entry.Key]
                          = entry.Value.InputSubjects;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Called when we are issuing queries from our caches.
        /// </summary>
        /// <param name="routes">The routes to issue queries for.</param>
        /// <param name="secondaryResults">Out list of SubjectQueryResults</param>
        /// <returns>The query results found in cache.</returns>
        protected override List<SubjectAndQueryResults>
          ExtractFunctionAndFindStore(
            IEnumerable<Route> routes,
            out
                List<SubjectAndQueryResults>
                secondaryResults)
        {
            // Passing true selects the extract branch of QueryCachedResults.
            return QueryCachedResults(routes,
                true, out secondaryResults);
        }

        /// <summary>
        /// Called when we are issuing queries from our caches.
        /// </summary>
        /// <param name="routes">The routes to issue queries for.</param>
        /// <param name="secondaryResults">Out list of SubjectQueryResults</param>
        /// <returns>The query results found in cache.</returns>
        protected override List<SubjectAndQueryResults>
          SelectFunctionAndFindStore(
            IEnumerable<Route> routes,
            out
                List<SubjectAndQueryResults>
                secondaryResults)
        {
            // Passing false selects the select branch of QueryCachedResults.
            return QueryCachedResults(routes,
                false,
                out secondaryResults);
        }


        /// <summary>
        /// Called when we are issuing queries from our caches.
        /// </summary>
        /// <param name="routes">The routes to issue queries for.</param>
        /// <param name="isExtract">True when called for an extract query.</param>
        /// <param name="secondaryResults">Out list of SubjectQueryResults</param>
        /// <returns>The query results found in cache.</returns>
        private List<SubjectAndQueryResults> QueryCachedResults(IEnumerable<Route> routes, bool isExtract, out List<SubjectAndQueryResults> secondaryResults)
        {
            List<SubjectAndQueryResults> primaryList;
            List<SubjectAndQueryResults> secondaryList;

            // The map has at most one entry per subject, so its count is the largest number of
            // items either result list can hold.
            Dictionary<Subject, PathServiceActivityQueue> subjectQueues = LastQueryResults.BuildAssistant;
            primaryList = new List<SubjectAndQueryResults>(subjectQueues.Count);
            secondaryList = new List<SubjectAndQueryResults>(subjectQueues.Count);
            // Each subject is processed on its own iteration with private lists, and only the
            // shared lists are locked. The order of entries in the returned lists therefore varies
            // from run to run.
            Parallel.ForEach(subjectQueues,
              keyValuePair =>
              {
                  Subject subject = keyValuePair.Key;
                  ulong queueId = keyValuePair.Value.Id;

                  List<RoutingQueryResult> primary = new List<RoutingQueryResult>();
                  List<RoutingQueryResult> secondary = new List<RoutingQueryResult>();

                  // A null subject contributes nothing to either list.
                  if (subject == null) return;

                  // If SubjectDomainMap is null or has no domain for the subject, domain is null
                  // and the domain-less branch below is taken.
                  Domain domain = SubjectDomainMap?.GetDomain(subject);

                  // There are four paths, by kind and by whether a domain is known. With a domain,
                  // each route produces both primary and secondary results. Without one, it
                  // produces primary results only. For example, an extract with a domain and two
                  // routes calls OpenFile and InsertComponent twice each.
                  if (isExtract)
                  {
                      if (domain != null)
                      {
                          foreach (Route route in routes)
                          {
                              primary.AddRange(
                                keyValuePair.Value.OpenFile(
                                  route, domain));

                              secondary.AddRange(
                                keyValuePair.Value.InsertComponent(
                                  route, domain));
                          }
                      }
                      else
                      {
                          foreach (Route route in routes)
                          {
                              primary.AddRange(
                                keyValuePair.Value.AddAspect(route));
                          }
                      }
                  }
                  else
                  {
                      if (domain != null)
                      {
                          foreach (Route route in routes)
                          {
                              primary.AddRange(
                                keyValuePair.Value.JoinBitmap(
                                  route, domain));

                              secondary.AddRange(
                                keyValuePair.Value.SaveConnection(
                                  route, domain));
                          }
                      }
                      else
                      {
                          foreach (Route route in routes)
                          {
                              primary.AddRange(
                                keyValuePair.Value.PublishView(route));
                          }
                      }
                  }

                  // Subjects whose queue returned no results for any route are left out instead of
                  // being added with an empty array.
                  if (primary.Count != 0)
                      lock (primaryList)
                          primaryList.Add(new SubjectAndQueryResults(
                            subject,
                            primary.ToArray(),
                            queueId));

                  // Secondary entries carry the same subject and queue id as the matching primary
                  // entry, but either list can hold a subject that the other lacks.
                  if (secondary.Count != 0)
                      lock (secondaryList)
                          secondaryList.Add(new SubjectAndQueryResults(
                            subject,
                            secondary.ToArray(),
                            queueId));
              });

            // The out list is a copy of the list built in the loop, and the primary list is
            // returned as it is.
            secondaryResults = new List<SubjectAndQueryResults>(secondaryList);
            return primaryList;
        }
        /// <summary>
        /// Hook for building queries.
        /// </summary>
        /// <param name="subjects">Subject used for query.</param>
        /// <returns>A manual routing query.</returns>
        protected override PRIRORA.RoutingEngine.ClientServices.Querying.Query ReduceStubAndFindStore(QuerySubjects
            subjects)
        {
            // GroupNames is copied into a new HashSet, so later changes to the source's names do
            // not reach a query that has already been built.
            ManualRoutablesQuery
            query
                =
                new ManualRoutablesQuery(subjects, Context.RoutingContext)
                {
                    GroupingMode =
                        this.GroupingMode,
                    Filters =
                    {
                        GroupNames
                        =
                                groupNamesSource?.GroupNames == null
                            ? new HashSet<string>()
                            : new HashSet<string>(groupNamesSource.GroupNames),
                        AddressingScope
                            = AddressingScope,
                        LayerFilter =
                            Layers,
                        TagFilters
                            = TagFilters
                    }
                };

            // CarriedSignals is assigned only when Signals differs from its default. Otherwise the
            // query keeps whatever value ManualRoutablesQuery starts with.
            if (Signals != default(Signals))
                query.Filters.CarriedSignals =
                    Signals;

            return query;
        }

        public override bool FormatDeploymentAndFindStore(SubjectCollection subjects)
        {
            // The session is registered before the base call runs, so it appears in the table even
            // when the base returns false. A second Begin with the same Id replaces the earlier
            // entry.
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ManualRoutingQuerySession.Begin");
            lock (sessionsLock)
            {
                activeSessions[Id] = this;
            }

            return base.FormatDeploymentAndFindStore(subjects);
        }

        public override void ExitIconAndFindStore()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ManualRoutingQuerySession.End");
            // Dictionary.Remove does nothing for an Id that is not listed, so End without a prior
            // Begin only logs and calls the base.
            lock (sessionsLock)
            {
                activeSessions.Remove(this.Id);
            }

            base.ExitIconAndFindStore();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Specifies groups for our query.
        /// </summary>
        private readonly ISpecifiesGroupNames
          groupNamesSource;

        /// <summary>
        /// A single static lock guards activeSessions for all instances.
        /// </summary>
        private static readonly object
          sessionsLock
            = new object();

        /// <summary>
        /// Keyed by session Id. Two sessions with the same Id cannot both be listed; the later
        /// registration wins, and ending either one removes the entry.
        /// </summary>
        private static readonly
          Dictionary<int,
              PackageEditorActivityQueue>
          activeSessions
            = new Dictionary
              <int,
                PackageEditorActivityQueue>();

        #endregion
    }
}
