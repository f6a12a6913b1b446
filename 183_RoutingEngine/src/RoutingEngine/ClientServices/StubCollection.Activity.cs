using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Base class for activities that maintain a collection of stubs.
	/// </summary>
	internal abstract class StubCollectionActivityQueue : PartitionScopeActivityQueue, IHandlesRoutingServerUpdates, IHandlesUpdates, IHandlesDomainManagerUpdates
	{
		#region Query/Results Members

		/// <summary>
		///     Whether or not this activity is currently processing.
		/// </summary>
		public bool HasValidProcessingData => ExecutorProcessingActive;

		/// <summary>
		///     Gets and sets the last set of query results, if any.
		/// </summary>
		protected DeploymentSerializerActivityQueue? LastQueryResults
		{
			get;
			private set;
		}

		/// <summary>
		///     Gets or sets the maintainer which forwards routing server updates to this instance.
		/// </summary>
		private ControlProviderActivityQueue? Maintainer
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the AddressingScope for this instance.
		/// </summary>
		internal AddressingScope AddressingScope
		{
			get;
			set;
		} = AddressingScope.Any;

		/// <summary>
		///     Gets or sets the GroupingMode for this instance.
		/// </summary>
		internal GroupingMode GroupingMode
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the TagFilters for this instance.
		/// </summary>
		internal string[]? TagFilters
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the Signals for this instance.
		/// </summary>
		internal Signals Signals
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the Layers for this instance.
		/// </summary>
		internal Layers Layers
		{
			get;
			set;
		}

		/// <summary>
		///     Gets the query subjects to run a query for, keyed by subject.
		/// </summary>
		private Dictionary<Subject, QuerySubjects> QuerySubjectsBySubject
		{
			get
			{
				var inputSubject = new Subject(InputSubjects.IOStyle);
				var map = SubjectDomainMap;
				// With no map there is still one entry, for the input subject with empty query
				// subjects, so callers always get at least one key.
				if (map == null)
				{
					return new Dictionary<Subject, QuerySubjects>
					{
						{ inputSubject, QuerySubjects.GetEmpty(inputSubject.IOStyle) }
					};
				}

				if (map.SubjectsList.Count > 0)
				{
					List<Subject> subjects = map.SubjectsList;
					List<Domain> domains = map.DomainsList;

					// In Multiple style the subject and domain lists are read by the same index,
					// so subjects[i] must pair with domains[i].
					if (InputSubjects.Style == SubjectStyle.Multiple)
					{
						// one query per subject
						var querySubjectsBySubject = new Dictionary<Subject, QuerySubjects>();
						for (int i = 0; i < subjects.Count; i++)
						{
							Subject subject = subjects[i];
							QuerySubjects querySubjects = QuerySubjects.BuildFromDomain(domains[i]) ?? QuerySubjects.GetEmpty(subject.IOStyle);
							querySubjectsBySubject.Add(subject, querySubjects);
						}
						return querySubjectsBySubject;
					}

					// one query for all domains, keyed by the first subject
					Subject firstSubject = subjects[0];
					QuerySubjects combinedQuerySubjects = QuerySubjects.BuildFromDomains(domains) ?? QuerySubjects.GetEmpty(firstSubject.IOStyle);
					return new Dictionary<Subject, QuerySubjects>
					{
						{ firstSubject, combinedQuerySubjects }
					};
				}

				// An empty subject list falls back to the domain mapped to the input subject, or
				// to empty query subjects when none is mapped.
				QuerySubjects inputQuerySubjects = QuerySubjects.BuildFromDomain(map.GetDomain(inputSubject)) ?? QuerySubjects.GetEmpty(inputSubject.IOStyle);
				return new Dictionary<Subject, QuerySubjects>
				{
					{ inputSubject, inputQuerySubjects }
				};
			}
		}

		/// <summary>
		///     Gets the current query results, running the query first if there are none yet. Returns null when this
		///     activity is not processing.
		/// </summary>
		internal DeploymentSerializerActivityQueue? CopyBookmarkAndFindStore
		{
			get
			{
				lock (SyncObject)
				{
					if (!ExecutorProcessingActive)
					{
						return null;
					}

					if (LastQueryResults == null)
					{
						// Results are built lazily on first read and kept until a re-run, teardown
						// or dispose clears them. The re-run raises ClientQueryCompleted while
						// SyncObject is still held, so handlers of that event run inside this
						// lock.
						ReRunQueryCore();
					}

					return LastQueryResults;
				}
			}
		}

		#endregion

		#region Object Initialization

		internal StubCollectionActivityQueue(ISessionContext context, int id, SubjectsToDomainsMapper subjectsToDomainsMapper) : base(context, id, subjectsToDomainsMapper)
		{
		}

		/// <summary>
		/// Starts this collection and begins monitoring maintenance updates. If successful, returns true; upon
		/// failure returns false. Note that this activity will still need to be torn down if the method fails.
		/// </summary>
		public override bool TrySetUp(SubjectCollection candidateInputSubjects)
		{
			lock (SyncObject)
			{
				if (!base.TrySetUp(candidateInputSubjects))
				{
					return false;
				}

				// Cleared so the first read after setup runs a fresh query.
				LastQueryResults = null;

				// An existing maintainer is kept, so repeated setups without teardown do not
				// create a second one.
				if (Maintainer == null)
				{
					Maintainer = new ControlProviderActivityQueue(this, this, Context);
				}

				return true;
			}
		}

		#endregion

		#region TearDown and Dispose

		/// <summary>
		///     Tears down this instance, stopping maintenance updates and clearing the query results. This
		///     instance can be later restarted via TrySetUp.
		/// </summary>
		public override void TearDown()
		{
			lock (SyncObject)
			{
				try
				{
					// The maintainer is disposed first so it stops forwarding updates before the
					// results are cleared.
					if (Maintainer != null)
					{
						Maintainer.Dispose();
						Maintainer = null;
					}

					LastQueryResults = null;
				}
				finally
				{
					// Call the base class, making sure we unconditionally tear down even if we failed
					base.TearDown();
				}
			}
		}

		/// <summary>
		///     Optionally reclaims managed resources, and unconditionally reclaims unmanaged resources used by this object.
		/// </summary>
		/// <param name="canDisposeManagedResources">
		///     True to reclaim both managed and unmanaged resources; set to false to only reclaim
		///     unmanaged resources (presumably because the object is being GCed rather than disposed).
		/// </param>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			lock (SyncObject)
			{
				try
				{
					// clean up the maintainer when managed resources may be disposed
					if (canDisposeManagedResources && Maintainer != null)
					{
						Maintainer.Dispose();
						Maintainer = null;
					}

					// in all cases, clear state
					LastQueryResults = null;
					// Handlers are dropped so no client receives events from a disposed instance.
					ClientQueryResultsUpdated = null;
					ClientQueryResultsDeleted = null;
					RegisteredPackageSubjectsChanged = null;
					ClientQueryCompleted = null;
				}
				finally
				{
					// Call the base class, making sure we unconditionally dispose of
					// all our base objects even if our disposal code failed
					base.Dispose(canDisposeManagedResources);
				}
			}
		}

		#endregion

		#region Public Methods

		public bool SortProjectAndFindStore()
		{
			DeploymentSerializerActivityQueue? result;
			DeploymentSerializerActivityQueue? oldResults;

			lock (SyncObject)
			{
				if (!ExecutorProcessingActive)
				{
					return false;
				}

				// The old results are captured under the same lock as the re-run, so the
				// comparison in NotifyResultsChanged is against exactly the set that was replaced.
				oldResults = LastQueryResults;
				result = ReRunQueryCore();
			}

			// Called outside the lock because the notify helpers take SyncObject themselves and
			// then raise client events after releasing it.
			NotifyResultsChanged(oldResults, result);

			return true;
		}

		/// <summary>
		///     Handles the specified domain being unregistered.
		/// </summary>
		/// <param name="deregisteredAddress">The deregistered address.</param>
		/// <returns>true if the domain is handled by this activity and no other processing need be done.</returns>
		public bool HandleDomainUnregistered(Address deregisteredAddress)
		{
			// The domain check runs without the lock; TearDown takes SyncObject itself.
			var map = SubjectDomainMap;
			bool result = map != null &&
				ToolbarManagerActivityQueue.PublishDeployment<Domain>(map.Domains, domain => domain.Address.Equals(deregisteredAddress));

			// Only a session whose map contains the unregistered domain is torn down and reports
			// the domain as handled.
			if (result)
			{
				TearDown();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Re-runs the query and returns the results of each subject.
		/// If there were no results before or the query yields none, returns null.
		/// </summary>
		/// <returns></returns>
		protected Dictionary<Subject, RoutingQueryResult[]>? RebuildDockingPaneAndFindStore()
		{
			// Returns null without querying when no results exist yet, so this never performs a
			// first query.
			if (LastQueryResults == null)
			{
				return null;
			}

			// The re-run replaces LastQueryResults; each subject's stubs are then returned as an
			// array.
			DeploymentSerializerActivityQueue? rebuiltResults = ReRunQueryCore();
			if (rebuiltResults == null)
			{
				return null;
			}

			var virtualQueryResults = new Dictionary<Subject, RoutingQueryResult[]>();

			foreach (KeyValuePair<Subject, PathServiceActivityQueue> kvp in rebuiltResults)
			{
				RoutingQueryResult[] results = ToolbarManagerActivityQueue.JoinCommand(kvp.Value);

				virtualQueryResults[kvp.Key] = results;
			}

			return virtualQueryResults;
		}

		#endregion

		#region Query Helpers

		/// <summary>
		///     Updates the results for newly made routes. Returns the changed results; the refreshed results are
		///     returned through <paramref name="refreshedResults"/>.
		/// </summary>
		protected abstract List<SubjectAndQueryResults>? ExtractFunctionAndFindStore(IEnumerable<Route> routes, out List<SubjectAndQueryResults>? refreshedResults);

		/// <summary>
		///     Updates the results for unmade routes. Returns the removed results; the refreshed results are
		///     returned through <paramref name="refreshedResults"/>.
		/// </summary>
		protected abstract List<SubjectAndQueryResults>? SelectFunctionAndFindStore(IEnumerable<Route> routes, out List<SubjectAndQueryResults>? refreshedResults);

		/// <summary>
		///     Creates the query for the given query subjects, or null if there is nothing to query.
		/// </summary>
		protected abstract Query? ReduceStubAndFindStore(QuerySubjects querySubjects);

		/// <summary>
		///     Runs the query again for all subjects and stores the results in <see cref="LastQueryResults"/>.
		/// </summary>
		private DeploymentSerializerActivityQueue? ReRunQueryCore()
		{
			TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ReRunQueryCore called.");

			NotifyQueryRunning(true);
			// Cleared first so that if no subject produces a query, LastQueryResults stays null
			// and readers see no results rather than stale ones.
			LastQueryResults = null;

			var stubCollections = new Dictionary<Subject, PathServiceActivityQueue>();
			foreach (KeyValuePair<Subject, QuerySubjects> kvp in QuerySubjectsBySubject)
			{
				Query? query = ReduceStubAndFindStore(kvp.Value);
				// A subject whose query comes back null gets no stub collection, so it is absent
				// from the results rather than present and empty.
				if (query != null)
				{
					stubCollections.Add(kvp.Key, new PathServiceActivityQueue(query, Id));
				}
			}

			// Partitions are closed concurrently; Parallel.ForEach blocks until every collection
			// has finished, so the results stored below are complete.
			Parallel.ForEach(stubCollections.Values, stubCollection => stubCollection.ClosePartition());

			if (stubCollections.Count > 0)
			{
				LastQueryResults = new DeploymentSerializerActivityQueue(stubCollections);
			}

			NotifyQueryRunning(false);
			return LastQueryResults;
		}

		private void NotifyResultsChanged(DeploymentSerializerActivityQueue? oldResults, DeploymentSerializerActivityQueue? newResults)
		{
			// When the new query yields nothing, every old result is reported as removed and
			// nothing is reported as updated.
			if (newResults == null)
			{
				if (oldResults != null)
				{
					NotifyResultsRemoved(DatabaseHelperActivityQueue.PublishDeployment(oldResults));
				}
				return;
			}

			// With new results present, only the entries that no longer appear are reported as
			// removed, then the whole new set is reported as updated.
			if (oldResults != null)
			{
				NotifyResultsRemoved(DatabaseHelperActivityQueue.FindStore(oldResults, newResults));
			}

			NotifyResultsUpdated(DatabaseHelperActivityQueue.PublishDeployment(newResults));
		}

		/// <summary>
		/// Notify that results updated.
		/// </summary>
		/// <param name="refreshedResults"></param>
		/// <returns></returns>
		private bool NotifyResultsUpdated(IEnumerable<SubjectAndQueryResults> refreshedResults)
		{
			PriroraAssert.Assert(refreshedResults != null, "refreshedResults != null");
			SubjectAndQueryResults[] arrRefreshed = ToolbarManagerActivityQueue.JoinCommand(refreshedResults);
			if (arrRefreshed.Length == 0)
			{
				return false;
			}

			SubjectAndQueryResults[]? resultsMergedArr;
			lock (SyncObject)
			{
				if (!ExecutorProcessingActive)
				{
					return false;
				}

				// Merged against the current results; an empty merge means none of the refreshed
				// entries belong to this collection any more, so no event is raised.
				resultsMergedArr = LastQueryResults?.JoinCommand(arrRefreshed);
				if (resultsMergedArr == null || resultsMergedArr.Length == 0)
				{
					return false;
				}
			}
			// Raised after the lock is released so handlers cannot block other updates or re-enter
			// while SyncObject is held.
			OnClientQueryResultsUpdated(new SubjectsAndQueryResultsBySessionEventArgs(resultsMergedArr, Id));
			return true;
		}

		/// <summary>
		/// Notify that results removed.
		/// </summary>
		/// <param name="removedResults"></param>
		/// <returns></returns>
		private bool NotifyResultsRemoved(IEnumerable<SubjectAndQueryResults> removedResults)
		{
			PriroraAssert.Assert(removedResults != null, "removedResults != null");
			SubjectAndQueryResults[] arrRemoved = ToolbarManagerActivityQueue.JoinCommand(removedResults);
			if (arrRemoved.Length == 0)
			{
				return false;
			}

			SubjectAndQueryResults[]? resultsMergedArr;
			lock (SyncObject)
			{
				if (!ExecutorProcessingActive)
				{
					return false;
				}

				// Same rule as for updates: only entries that merge with the current results are
				// reported, and the event is raised outside the lock.
				resultsMergedArr = LastQueryResults?.JoinCommand(arrRemoved);
				if (resultsMergedArr == null || resultsMergedArr.Length == 0)
				{
					return false;
				}
			}
			OnClientQueryResultsDeleted(new SubjectsAndQueryResultsBySessionEventArgs(resultsMergedArr, Id));
			return true;
		}

		private void NotifyInputSubjectsChanged(SubjectCollection newSubjects)
		{
			OnRegisteredPackageSubjectsChanged(new SubjectCollectionEventArgs((SubjectCollection)newSubjects.DeepClone()));
		}

		private void NotifyQueryRunning(bool running)
		{
			OnClientQueryCompleted(new BoolValueEventArgs(running));
		}

		/// <summary>
		///     Helper method which returns true if and only if the given route's layer passes our filter.
		/// </summary>
		protected bool GenerateTemplateAndFindStore(Route r)
		{
			// A route passes when its layer is among the flags set in Layers; with no flags set,
			// no route passes.
			return Layers.HasBitFlag(r.Layer);
		}

		/// <summary>
		///     Called when a batch of domain unregistrations has finished. Does nothing by default.
		/// </summary>
		public virtual void HandleDomainUnregistrationsFinished()
		{
		}

		/// <summary>
		///     Handles route name changes.
		/// </summary>
		/// <param name="nameChangedEventArgs">The name changed event args.</param>
		public void HandleDomainNamesChanged(List<NameChangedEventArgs<Address>> nameChangedEventArgs)
		{
			var refreshedResults = new List<SubjectAndQueryResults>();

			lock (SyncObject)
			{
				if (!ExecutorProcessingActive)
				{
					return;
				}

				// Renames are applied only to results that already exist; they never trigger a
				// query.
				if (LastQueryResults == null)
				{
					return;
				}

				// Try to rename all stubs corresponding to this route.
				foreach (KeyValuePair<Subject, PathServiceActivityQueue> kvp in LastQueryResults)
				{
					// Create new query result to hold updates subject/result pairs etc.
					var result = new List<RoutingQueryResult>();

					PathServiceActivityQueue stubCollection = kvp.Value;

					// Go through event args so domain name changes of each domain under event args can be used to
					// record any renames against this domain's stub.
					foreach (NameChangedEventArgs<Address> nameChangedEventArg in nameChangedEventArgs)
					{
						// Get stub for this domain.
						RoutingQueryResult? stub = stubCollection.SelectQueue(nameChangedEventArg.Id);

						// If this subject returns that domain name (associated with nameChangedEventArg.Id),
						// then record the change.
						if (stub != null)
						{
							// The stub is changed in place, so the stored results already carry
							// the new name before clients are notified.
							stub.DisplayName = nameChangedEventArg.NewName;
							result.Add(stub);
						}
					}

					if (result.Count > 0)
					{
						refreshedResults.Add(new SubjectAndQueryResults(kvp.Key, result.ToArray(), stubCollection.Id));
					}
				}
			}

			// Notification happens after the lock is released; a batch that matches no stub raises
			// nothing.
			if (refreshedResults.Count > 0)
			{
				NotifyResultsUpdated(refreshedResults);
			}
		}

		/// <summary>
		///     Handles status changes.
		/// </summary>
		/// <param name="networkStatusEventArgs">The network status event args.</param>
		public void HandleDomainStatusChanged(List<NetworkStatusEventArgs<Address>> networkStatusEventArgs)
		{
			var refreshedResults = new List<SubjectAndQueryResults>();

			lock (SyncObject)
			{
				if (!ExecutorProcessingActive)
				{
					return;
				}

				if (LastQueryResults == null)
				{
					return;
				}

				// Try to find stubs corresponding to this route.
				foreach (KeyValuePair<Subject, PathServiceActivityQueue> kvp in LastQueryResults)
				{
					// 1. Create a new query result to hold updates subject/result pairs etc.
					var result = new List<RoutingQueryResult>();

					PathServiceActivityQueue stubCollection = kvp.Value;

					// 2. Go through event args so domain status changes of each domain under event args can be used to
					//    record any status changes against this domain's stub.
					foreach (NetworkStatusEventArgs<Address> networkStatusEventArg in networkStatusEventArgs)
					{
						// Get stub for this domain.
						RoutingQueryResult? stub = stubCollection.SelectQueue(networkStatusEventArg.Id);

						// If this subject holds a stub for that domain (associated with networkStatusEventArg.Id),
						// then record the change.
						if (stub != null)
						{
							// Any status other than Online is recorded as offline.
							stub.IsOnline = networkStatusEventArg.Status == NetworkStatus.Online;
							result.Add(stub);
						}
					}

					if (result.Count > 0)
					{
						refreshedResults.Add(new SubjectAndQueryResults(kvp.Key, result.ToArray(), stubCollection.Id));
					}
				}
			}

			if (refreshedResults.Count > 0)
			{
				// Notify
				NotifyResultsUpdated(refreshedResults);
			}
		}

		/// <summary>
		///     Handles new routes valid for registered subjects and responds with appropriate modifications
		///     to results.
		/// </summary>
		public virtual void HandleRoutesMade(List<Route> routes)
		{
			TraceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleRoutesMade processing {0} routes",
				routes.Count);

			bool listButtonLocalInputSubjects = false;
			SubjectCollection? currentInputSubjects = null;
			List<SubjectAndQueryResults>? changedResults;
			List<SubjectAndQueryResults>? refreshedResults;

			lock (SyncObject)
			{
				if (!ExecutorProcessingActive)
				{
					// Our background task is no longer processing
					return;
				}

				// Only routes on a layer selected by the Layers filter are considered; if none
				// pass, the method returns without calling the subclass.
				var layerFilteredRoutes = new List<Route>(routes.Count);
				for (int i = 0; i < routes.Count; i++)
				{
					// make sure the layer matches the filter
					Route candidateRoute = routes[i];
					if (GenerateTemplateAndFindStore(candidateRoute))
					{
						layerFilteredRoutes.Add(candidateRoute);
					}
				}

				if (!ToolbarManagerActivityQueue.PublishDeployment(layerFilteredRoutes))
				{
					// No more applicable new routes
					return;
				}

				// if a one to one stub contains one of the routed signals, then it is no longer local
				if (InputSubjects.Count > 0 &&
					ToolbarManagerActivityQueue.BuildAssistant(InputSubjects).IOStyle == RoutingAssignerArgs.IoStyle.OneToOne &&
					ToolbarManagerActivityQueue.PublishDeployment(layerFilteredRoutes, RouteAffectsInputSubjects))
				{
					// The input subjects are read while the lock is held; the copy sent to clients
					// is deep-cloned when the event is raised.
					currentInputSubjects = OpenProjectAndFindStore;
					listButtonLocalInputSubjects = true;
				}

				// The subclass updates results under the lock; events for its output are raised
				// only after the lock is released.
				changedResults = ExtractFunctionAndFindStore(layerFilteredRoutes, out refreshedResults);
			}

			// Order is changed results, then refreshed results, then the input-subject change.
			if (changedResults != null &&
				changedResults.Count > 0)
			{
				NotifyResultsUpdated(changedResults);
			}

			if (refreshedResults != null &&
				refreshedResults.Count > 0)
			{
				NotifyResultsUpdated(refreshedResults);
			}

			if (listButtonLocalInputSubjects && (currentInputSubjects != null))
			{
				NotifyInputSubjectsChanged(currentInputSubjects);
			}
		}

		/// <summary>
		///     Whether results affected by unmade routes are reported as deleted rather than as updated.
		/// </summary>
		/// <value>default is false.</value>
		protected virtual bool ExcludesAddressesInDomainZone
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		///     Handles the routes unmade event and responds with appropriate modifications to results.
		/// </summary>
		/// <param name="routes">The routes.</param>
		public virtual void HandleRoutesUnmade(List<Route> routes)
		{
			TraceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleRoutesUnmade processing {0} routes",
				ToolbarManagerActivityQueue.ChangeVector(routes));

			bool listButtonLocalInputSubjects = false;
			SubjectCollection? currentInputSubjects = null;
			List<SubjectAndQueryResults>? removed;
			List<SubjectAndQueryResults>? refreshed;

			lock (SyncObject)
			{
				if (!ExecutorProcessingActive)
				{
					// Our background task is no longer processing
					return;
				}

				var layerFilteredRoutes = new List<Route>(routes.Count);

				for (int i = 0; i < routes.Count; i++)
				{
					// make sure the layer matches the filter
					Route candidateRoute = routes[i];

					if (GenerateTemplateAndFindStore(candidateRoute))
					{
						layerFilteredRoutes.Add(candidateRoute);
					}
				}

				if (!ToolbarManagerActivityQueue.PublishDeployment(layerFilteredRoutes))
				{
					// No more applicable new routes
					return;
				}

				// with one to one input subjects, report the input subjects again
				if (ToolbarManagerActivityQueue.PublishDeployment(InputSubjects) &&
					ToolbarManagerActivityQueue.ConnectEmulator(InputSubjects).IOStyle == RoutingAssignerArgs.IoStyle.OneToOne)
				{
					currentInputSubjects = OpenProjectAndFindStore;
					listButtonLocalInputSubjects = true;
				}

				// The subclass computes removed and refreshed results under the lock; reporting
				// happens outside it.
				removed = SelectFunctionAndFindStore(layerFilteredRoutes, out refreshed);
			}

			bool removedResultsExist = (removed != null) && (removed.Count > 0);
			bool refreshedResultsExist = (refreshed != null) && (refreshed.Count > 0);

			// When the override returns true, both removed and refreshed results are sent as
			// deletions; otherwise both are sent as updates.
			if (ExcludesAddressesInDomainZone)
			{
				if (removedResultsExist)
				{
					NotifyResultsRemoved(removed);
				}

				if (refreshedResultsExist)
				{
					NotifyResultsRemoved(refreshed);
				}
			}
			else
			{
				if (removedResultsExist)
				{
					NotifyResultsUpdated(removed);
				}

				if (refreshedResultsExist)
				{
					NotifyResultsUpdated(refreshed);
				}
			}

			// Raised last, after the result events, with the snapshot taken inside the lock.
			if (listButtonLocalInputSubjects && (currentInputSubjects != null))
			{
				NotifyInputSubjectsChanged(currentInputSubjects);
			}
		}

		/// <summary>
		///     Returns true if the given route uses any address routed to the domain of one of the given subjects
		///     or to one of its subdomains.
		/// </summary>
		private bool RouteAffectsSubjects(IEnumerable<Subject> subjects, Route route)
		{
			foreach (Subject subject in subjects)
			{
				// Filter out invalid subjects
				if (subject == null)
				{
					continue;
				}

				// Filter out subjects without a mapper, or whose subject yields no domain
				Domain? foundSubjectDomain = SubjectDomainMap?.GetDomain(subject);
				if (foundSubjectDomain == null)
				{
					continue;
				}

				// Get a subject's routes using each subdomain.
				foreach (Domain sd in NetManager.Instance.Domains.GetSubDomains(foundSubjectDomain.Address))
				{
					Address[] subjectAddresses = RouteDatabase.Instance.GetRoutedAddresses(sd.Address);
					if ((subjectAddresses != null) && ToolbarManagerActivityQueue.PublishDeployment(subjectAddresses, route.UsesAddress))
					{
						return true;
					}
				}

				// Get the subject's full domain routes.
				Address[]? subdomainAddresses = RouteDatabase.Instance.GetRoutedAddresses(foundSubjectDomain.Address);
				if (subdomainAddresses != null && ToolbarManagerActivityQueue.PublishDeployment(subdomainAddresses, route.UsesAddress))
				{
					return true;
				}
			}

			return false;
		}

		private bool RouteAffectsInputSubjects(Route route)
		{
			return RouteAffectsSubjects(InputSubjects, route);
		}

		#endregion

		#region Events

		/// <summary>
		///     Fired when query results have been updated.
		/// </summary>
		public event EventHandler<SubjectsAndQueryResultsBySessionEventArgs>? ClientQueryResultsUpdated;

		private void OnClientQueryResultsUpdated(SubjectsAndQueryResultsBySessionEventArgs queryResultsBySessionEventArgs)
		{
			ClientQueryResultsUpdated?.Invoke(this, queryResultsBySessionEventArgs);
		}

		/// <summary>
		///     Fired when query results have been removed.
		/// </summary>
		public event EventHandler<SubjectsAndQueryResultsBySessionEventArgs>? ClientQueryResultsDeleted;

		private void OnClientQueryResultsDeleted(SubjectsAndQueryResultsBySessionEventArgs queryResultsBySessionEventArgs)
		{
			ClientQueryResultsDeleted?.Invoke(this, queryResultsBySessionEventArgs);
		}

		/// <summary>
		///     Fired with a copy of the input subjects when newly made or unmade routes affect them.
		/// </summary>
		public event EventHandler<SubjectCollectionEventArgs>? RegisteredPackageSubjectsChanged;

		private void OnRegisteredPackageSubjectsChanged(SubjectCollectionEventArgs e)
		{
			RegisteredPackageSubjectsChanged?.Invoke(this, e);
		}

		/// <summary>
		///     Fired with true when a re-query starts and with false when it has finished.
		/// </summary>
		public event EventHandler<BoolValueEventArgs>? ClientQueryCompleted;

		private void OnClientQueryCompleted(BoolValueEventArgs e)
		{
			ClientQueryCompleted?.Invoke(this, e);
		}

		#endregion
	}
}
