using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace RoutingEngine.ClientServices
{
	internal sealed class AutoRoutingQuerySession : DisposableObject, IHandlesRoutingServerUpdates, IHandlesUpdates, IHandlesDomainManagerUpdates
	{
		private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("AutoRouteQuerySession");

		private readonly object syncObj = new object();

		private static readonly Dictionary<Subject, QuerySubjects> emptySubjectsMap =
			new Dictionary<Subject, QuerySubjects>();

		internal AutoRoutingQuerySession(ISessionContext context)
		{
			PriroraAssert.Assert(context != null, "sessionContext != null");

			Context = context;

			SubjectsMapper = new AutoRoutingSubjectsToDomainsMapper(context);
		}

		private AutoRoutablesQuery CreateQueryOut(QuerySubjects subjects)
		{
			return new AutoRoutablesQuery(subjects, Context.RoutingContext, false);
		}

		public void HandleRoutesMade(List<Route> routes)
		{
			Reevaluate();
		}

		public void HandleRoutesUnmade(List<Route> routes)
		{
			Reevaluate();
		}

		public void HandleDomainUnregistrationsFinished()
		{
			Reevaluate();
		}

		public ISessionContext Context { get; private set; }
		private SubjectsToDomainsMapper SubjectsMapper { get; set; }
		private SubjectCollection InputSubjects { get; set; }
		private SubjectDomainMap SubjectDomainMap { get; set; }

		///<summary>Gets a value indicating whether this query session has valid querying data.</summary>
		internal bool HasValidQueryData
		{
			get { return InputSubjects != null; }
		}


		internal SubjectCollection MappedSubjects
		{
			get
			{
				lock (syncObj)
				{
					if (!HasValidQueryData) return null;

					// Before the first mapping, the raw input subjects are reported. If even those
					// are null, Subject.None stands in as the catch-all.
					var subjects = this.SubjectDomainMap == null
						               ? this.InputSubjects?.AsEnumerable().ToArray()
						                 // entire input subject catch-all
						                 ?? new[] { Subject.None }
						               : this.SubjectDomainMap.Subjects;

					if (subjects == null)
					{
						TraceSource.TraceEvent(TraceEventType.Error, 0, "get_MappedSubjects: subjects is null");
						return SubjectCollection.Empty;
					}

					// prefixes

					var versionedPrefix = NetManager.Instance.Domains?.GetPrefix(this.SubjectDomainMap) ?? 0;
					var versionedPrefixed = SubjectDomainMapExtensions.HasAutoMatch(this.SubjectDomainMap, this.InputSubjects.IOStyle);

					return new SubjectCollection(subjects, this.InputSubjects.IOStyle,
						this.InputSubjects.Style,
						versionedPrefix, versionedPrefixed);
				}
			}
		}

		///<summary>Gets a value indicating whether this query session has valid processing data.</summary>
		public bool HasValidProcessingData
		{
			get { return HasValidQueryData; }
		}

		private SubjectAndAutoRoutesCollection LastQueryResults { get; set; }

		private AutoQuerierMaintainer Maintainer { get; set; }

		/// <summary>
		///     Gets the query subjects keyed and mapped in a dictionary, by each input subject.
		///     If the input subjects style is <see cref="SubjectStyle.Splay" />,
		///     this method will return a dictionary containing the query subjects of each mapped domain, keyed on the subject
		///     with which it is associated.
		///     Otherwise this method will return a dictionary containing a single query subjects instance built from all mapped
		///     domains and keyed on the first mapped subject.
		///     If no subject is mapped, the single entry is keyed on a subject of the input style.
		/// </summary>
		private Dictionary<Subject, QuerySubjects> QuerySubjectsMap
		{
			get
			{
				// This is built before the null check because it is needed only when no subject
				// matched a domain. It throws if InputSubjects is null, so callers must have
				// checked HasValidQueryData.
				var inputSubject = new Subject(this.InputSubjects.IOStyle);

				// Before Begin, or after the mapper finds nothing, no queries are built. This
				// shared static map must never be mutated by callers.
				if (this.SubjectDomainMap == null) return emptySubjectsMap;

				// we have at least one subject that matches a domain; others may be associated with the domain in effect, or they
				// may not.
				if (this.SubjectDomainMap.SubjectsList.Count > 0)
				{
					var subjects = this.SubjectDomainMap.SubjectsList;
					var domains = this.SubjectDomainMap.DomainsList;

					// splayed subjects each get the query subjects of their own domain.
					if (this.InputSubjects.Style == SubjectStyle.Splay)
					{
						var map = new Dictionary<Subject, QuerySubjects>();
						{
							// This relies on SubjectsList and DomainsList being index-aligned. A
							// DomainsList shorter than SubjectsList would throw here.
							for (var i = 0; i < subjects.Count; i++)
							{
								var subject = subjects[i];

								// we know there's at least one subject that matches a domain.
								var qs = QuerySubjects.BuildFromDomain(domains[i])
								         ?? QuerySubjects.GetEmpty(subject.IOStyle);

								// Dictionary.Add throws on a duplicate key, so the mapped subjects
								// must be distinct.
								map.Add(subject, qs);
							}
						}
						return map;
					}

					// otherwise the set of domains is aggregated under the first subject.
					var firstSubject = subjects[0];

					var aggregatedSubjects = QuerySubjects.BuildFromDomains(domains) ?? QuerySubjects.GetEmpty(firstSubject.IOStyle);
					return new Dictionary<Subject, QuerySubjects>
					       {
						       // return a dictionary containing a single entry where the input subject(s) are mapped to the domain subject.
						       {
							       firstSubject,
							       aggregatedSubjects
						       }
					       };
				}

				// none of the subjects match one or more domains;
				// pass some possibly known subject-to-domain mapping to the query and let it sort it out.
				var domain = this.SubjectDomainMap.GetDomain(inputSubject);
				var defaultSubjects = QuerySubjects.BuildFromDomain(domain)
				                      ?? QuerySubjects.GetEmpty(inputSubject.IOStyle);

				return new Dictionary<Subject, QuerySubjects>
				       {
					       // return a dictionary containing a single entry where the input subject is mapped to the detected domain.
					       {
						       inputSubject,
						       defaultSubjects
					       }
				       };
			}
		}

		internal SubjectAndAutoRoutesCollection Query
		{
			get
			{
				lock (syncObj)
				{
					if (!HasValidQueryData) return null;

					// the cached results live on this.LastQueryResults
					if (this.LastQueryResults == null) ExecuteQuery();

					return this.LastQueryResults;
				}
			}
		}

		private SubjectAndAutoRoutesCollection ExecuteQuery()
		{
			LastQueryResults = null;

			var queries = new Dictionary<Subject, AutoRoutablesQueryResult>();
			foreach (var pair in QuerySubjectsMap)
			{
				var query = CreateQueryOut(pair.Value);

				if (query != null) queries.Add(pair.Key, new AutoRoutablesQueryResult(query));
			}

			// A single query runs on the calling thread to avoid Parallel.ForEach overhead. Each
			// query writes only its own result object, so running them in parallel needs no extra
			// locking.
			if (queries.Count > 1) Parallel.ForEach(queries.Values, q => q.Execute());
			else if (queries.Count == 1) queries.Values.FirstOrDefault().Execute();

			// An empty map still stores SubjectAndAutoRoutesCollection.Empty rather than null.
			// This stops the Query getter from re-running the query on every read.
			if (queries.Count > 0) LastQueryResults = new SubjectAndAutoRoutesCollection(queries);
			else LastQueryResults = SubjectAndAutoRoutesCollection.Empty;

			return LastQueryResults;
		}

		public bool Begin(SubjectCollection subjects)
		{
			lock (syncObj)
			{
				if (subjects.Any(s => s == null))
				{
					TraceSource.TraceEvent(TraceEventType.Error, 0,
					                       "AutoRouteQuerySession.Begin: one or more provided subjects is null");

					return false;
				}

				InputSubjects = subjects;

				// The mapping must be recomputed before the cache is cleared, so that the next
				// ExecuteQuery builds queries from the new subjects.
				SubjectDomainMap = SubjectsMapper.MapSubjectsToDomains(subjects);

				// anything cached references the OLD input; clear before we do anything else
				LastQueryResults = null;

				// One maintainer is kept for the life of the session. A repeated Begin reuses it
				// rather than subscribing twice.
				if (Maintainer == null)
				{
					Maintainer = new AutoQuerierMaintainer(this, this, Context);
				}

				return true;
			}
		}

		public void End()
		{
			lock (syncObj)
			{
				try
				{
					if (Maintainer != null)
					{
						Maintainer.Dispose();
						Maintainer = null;
					}

					LastQueryResults = null;
				}
				finally
				{
					// The lock re-entry is harmless because C# locks are reentrant on the same
					// thread; this block clears the input even if disposing the maintainer throws,
					// which leaves HasValidQueryData false afterwards.
					lock (syncObj)
					{
						InputSubjects = null;
						SubjectDomainMap = null;
					}
				}
			}
		}

		///<summary>Re-evaluates the results of this session and notifies any event listeners of the results.</summary>
		/// <returns>A value indicating whether or not there are active routables for this subject.</returns>
		public bool Reevaluate()
		{
			SubjectAndAutoRoutesCollection lastResults;
			SubjectAndAutoRoutesCollection refreshedResults;

			// The lock covers only the snapshot and the re-query. Listeners are notified after it
			// is released, so a handler that calls back into the session cannot deadlock on
			// syncObj.
			lock (syncObj)
			{
				if (!HasValidQueryData) return false;

				// This must be captured before ExecuteQuery, because ExecuteQuery overwrites
				// LastQueryResults. Without it there would be nothing to diff against when working
				// out what was removed.
				lastResults = LastQueryResults;

				// this run may recreate all queriers, query all of them, and it will store the results.
				refreshedResults = ExecuteQuery();
			}

			// now we deal with the results.
			HandleQueryResults(lastResults, refreshedResults);
			return true;
		}

		public bool HandleDomainUnregistered(Address deregisteredAddress)
		{
			// is there an existing subject-to-domain mapping?

			var subjectDomainMap = this.SubjectDomainMap;
			if (subjectDomainMap != null && subjectDomainMap.Domains.Any(d => d.Address.Equals(deregisteredAddress)))
			{
				// a mapped domain went away, so this session ends.
				this.End();
				return true;
			}

			return false;
		}

		private void HandleQueryResults(SubjectAndAutoRoutesCollection last, SubjectAndAutoRoutesCollection refreshed)
		{
			if (refreshed != null)
			{
				// The previous results are diffed against the refreshed ones so listeners learn of
				// removals before updates.
				if (last != null) RaiseQueryRemoved(QueryResultsHelper.GetRemoved(last, refreshed));

				UpdateQueryItemsSorted(QueryResultsHelper.Flatten(refreshed));
			}
			// no fresh results: everything from the last run is gone
			else if (last != null)
			{
				RaiseQueryRemoved(QueryResultsHelper.Flatten(last));
			}
		}

		private bool UpdateQueryItemsSorted(IEnumerable<SubjectAndAutoRoutes> queried)
		{
			PriroraAssert.Assert(queried != null, "refreshedResults != null");

			var queriedArray = queried.ToArray();

			if (queriedArray.Length == 0) return false;

			SubjectAndAutoRoutes[] results;
			lock (syncObj)
			{
				if (!HasValidQueryData) return false;

				// Only results still present in the current cache are reported. If End or a newer
				// re-query ran after the lock was released, stale items are dropped rather than
				// raised.
				results = LastQueryResults?.FilterCurrent(queriedArray);
				if (results == null || results.Length == 0) return false;
			}

			RaiseQueryUpdated(new SubjectAndAutoRoutesCollectionEventArgs(results));
			return true;
		}

		private bool RaiseQueryRemoved(IEnumerable<SubjectAndAutoRoutes> removedResults)
		{
			PriroraAssert.Assert(removedResults != null, "removedResults != null");

			var removedArray = removedResults.ToArray();

			if (removedArray.Length == 0) return false;

			SubjectAndAutoRoutes[] queryResults;
			lock (syncObj)
			{
				if (!HasValidQueryData) return false;

				// This keeps only removed items that the current cache still recognises, mirroring
				// the update path. If nothing survives the filter, no event is raised.
				queryResults = LastQueryResults?.FilterCurrent(removedArray);
				if (queryResults == null || queryResults.Length == 0) return false;
			}

			OnQueryRemoved(new SubjectAndAutoRoutesCollectionEventArgs(queryResults));
			return true;
		}

		public void HandleDomainNamesChanged(List<NameChangedEventArgs<Address>> nameChangedEventArgs)
		{
		}

		public void HandleDomainStatusChanged(List<NetworkStatusEventArgs<Address>> networkStatusEventArgs)
		{
		}

		public event EventHandler<SubjectAndAutoRoutesCollectionEventArgs> QueryUpdated;

		private void RaiseQueryUpdated(SubjectAndAutoRoutesCollectionEventArgs e)
		{
			QueryUpdated?.Invoke(this, e);
		}

		public event EventHandler<SubjectAndAutoRoutesCollectionEventArgs> QueryRemoved;

		private void OnQueryRemoved(SubjectAndAutoRoutesCollectionEventArgs e)
		{
			QueryRemoved?.Invoke(this, e);
		}

		protected override void Dispose(bool disposing)
		{
			lock (syncObj)
			{
				try
				{
					// this must be disposed first so it isn't receiving
					// events after we have cleared out the object fields leaving
					// us mostly useless with null objects.
					if (disposing && Maintainer != null)
					{
						Maintainer.Dispose();
						Maintainer = null;
					}

					LastQueryResults = null;

					// Detaching listeners means events raised later by a concurrent re-query reach
					// nobody.
					QueryUpdated = null;
					QueryRemoved = null;
				}
				finally
				{
					// The outer lock is still held, so re-entering it only nests. The fields are
					// cleared even if the maintainer or event cleanup throws, and base.Dispose
					// runs last even if clearing fails.
					lock (syncObj)
					{
						try
						{
							InputSubjects = null;
							SubjectDomainMap = null;
							Context = null;
							SubjectsMapper = null;
						}
						finally
						{
							base.Dispose(disposing);
						}
					}
				}
			}
		}
	}

	internal sealed class ManualRoutingQuerySession : QuerySession
	{
		private readonly ISpecifiesGroupNames groupNamesProvider;
		/// <summary>
		/// This lock is static and shared by all manual sessions because it guards the static
		/// QuerySessions registry, not per-instance state.
		/// </summary>
		private static readonly object syncObj = new object();

		internal ManualRoutingQuerySession(ISessionContext context, int id, SubjectsToDomainsMapper subjectsMapper,
		                                   ISpecifiesGroupNames groupNamesProvider)
			: base(context, id, subjectsMapper)
		{
			PriroraAssert.Assert(context != null, "context != null");
			PriroraAssert.Assert(subjectsMapper != null, "subjectsMapper != null");

			this.groupNamesProvider = groupNamesProvider;
		}

		/// <summary> Holds the sessions that have begun, keyed by their id.</summary>
		private static readonly Dictionary<int, ManualRoutingQuerySession> QuerySessions =
			new Dictionary<int, ManualRoutingQuerySession>();

		internal static Dictionary<int, SubjectCollection> SubjectCollections
		{
			get
			{
				var subjectCollections = new Dictionary<int, SubjectCollection>();
				lock (ManualRoutingQuerySession.syncObj)
				{
					// This returns a snapshot copy, so callers can enumerate it without holding
					// the registry lock.
					foreach (var keyValuePair in ManualRoutingQuerySession.QuerySessions)
						subjectCollections[keyValuePair.Key] = keyValuePair.Value.InputSubjects;
				}
				return subjectCollections;
			}
		}

		protected override List<SubjectAndQueryResults> ProcessRoutesMade(IEnumerable<Route> routes,
		                                                                  out List<SubjectAndQueryResults> unmadeResults)
		{
			return ProcessRoutesCore(routes, isMade: true, unmadeResults: out unmadeResults);
		}

		protected override List<SubjectAndQueryResults> ProcessRoutesUnmade(IEnumerable<Route> routes,
		                                                                    out List<SubjectAndQueryResults> removedResults)
		{
			return ProcessRoutesCore(routes, isMade: false, unmadeResults: out removedResults);
		}

		private List<SubjectAndQueryResults> ProcessRoutesCore(IEnumerable<Route> routes,
		                                                       bool isMade,
		                                                       out List<SubjectAndQueryResults> unmadeResults)
		{
			var queryResults = LastQueryResults.AllQueryResults;
			var updated = new List<SubjectAndQueryResults>(queryResults.Count);
			var removed = new List<SubjectAndQueryResults>(queryResults.Count);

			// populate the results.
			Parallel.ForEach(queryResults, pair =>
			{
				var subject = pair.Key;
				var queryResult = pair.Value;
				var queryId = queryResult.Id;
				var found = new List<RoutingQueryResult>();
				var lost = new List<RoutingQueryResult>();

				if (subject == null) return;

				var domain = SubjectDomainMap?.GetDomain(subject);

				foreach (var route in routes)
				{
					// With no known domain, route changes are reported only as found results,
					// never as lost ones.
					if (domain == null)
					{
						if (isMade) found.AddRange(queryResult.ResultsForRouteMade(route));
						else found.AddRange(queryResult.ResultsForRouteUnmade(route));
						continue;
					}

					if (isMade)
					{
						found.AddRange(queryResult.ResultsForRouteMade(route, domain));
						lost.AddRange(queryResult.RemovedResultsForRouteMade(route, domain));
					}
					else
					{
						found.AddRange(queryResult.ResultsForRouteUnmade(route, domain));
						lost.AddRange(queryResult.RemovedResultsForRouteUnmade(route, domain));
					}
				}

				if (found.Count != 0)
				{
					lock (updated) updated.Add(new SubjectAndQueryResults(subject, found.ToArray(), queryId));
				}

				if (lost.Count != 0)
				{
					lock (removed) removed.Add(new SubjectAndQueryResults(subject, lost.ToArray(), queryId));
				}
			});

			// The out list is copied so the caller gets a list separate from the one filled during
			// the parallel pass.
			unmadeResults = new List<SubjectAndQueryResults>(removed);
			return updated;
		}

		protected override Query CreateQueryOut(QuerySubjects subjects)
		{
			// create a query and add any configured filters
			var query = new ManualRoutablesQuery(subjects, Context.RoutingContext)
			            {
				            GroupingMode = GroupingMode,
				            Filters =
				            {
					            // pass on the group names of interest
					            GroupNames = groupNamesProvider?.GroupNames == null ? new HashSet<string>() : new HashSet<string>(groupNamesProvider.GroupNames),
					            AddressingScope = AddressingScope,
					            LayerFilter = Layers,
					            TagFilters = TagFilters
				            }
			            };

			// The carried-signal filter is set only when signals differ from the default, so the
			// query's own default is kept otherwise.
			if (Signals != default(Signals)) query.Filters.CarriedSignals = Signals;

			return query;
		}

		public override bool Begin(SubjectCollection subjects)
		{
			TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ManualRoutingQuerySession.Begin");
			lock (ManualRoutingQuerySession.syncObj)
			{
				// The session is registered before base.Begin runs, so it appears in
				// SubjectCollections even if Begin then fails. Reusing an Id replaces the earlier
				// session.
				ManualRoutingQuerySession.QuerySessions[Id] = this;
			}
			return base.Begin(subjects);
		}

		public override void End()
		{
			TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ManualRoutingQuerySession.End");
			lock (ManualRoutingQuerySession.syncObj)
			{
				// The session is removed from the registry before base.End, so SubjectCollections
				// stops listing it first.
				ManualRoutingQuerySession.QuerySessions.Remove(Id);
			}
			base.End();
		}
	}
}
