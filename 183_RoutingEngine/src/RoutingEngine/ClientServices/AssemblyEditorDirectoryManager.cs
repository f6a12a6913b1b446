using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Makes and unmakes routes between given addresses and the domains of the
    /// session's subjects.
    /// </summary>
    internal sealed class AssemblyEditorDirectoryManager : ConditionAttributeDirectoryManager
    {
		private const string MakeRoutesFailedMessage    = "Failed to make route(s)";
		private const string UnmakeRoutesFailedMessage  = "Failed to unmake route(s)";
 
        internal AssemblyEditorDirectoryManager (ISessionContext context, 
                                           int id,
                                           SubjectsToDomainsMapper mapper)
            : base (context, id, mapper)
        {
		}

		/// <summary>
		/// Makes routes from the given addresses to the domains of the session's subjects and,
		/// when requested, the matching affinity routes.
		/// </summary>
		/// <param name="routeAddresses">the addresses to route</param>
		/// <param name="behaviour">the routing behaviour</param>
		/// <returns><c>true</c> if the routes were made without failures, <c>false</c> otherwise.</returns>
		public bool SelectWindowAndReplaceDomain(Address[] routeAddresses,
			RoutingBehaviour behaviour = null)
		{
            var addresses = routeAddresses;
			List<Address> domainAddresses;
			List<Address> affinityAddresses = null;
			List<Address> affinityDomainAddresses = null;
			Router routingContext;
			// Session state is read under the lock, but routing itself runs after the lock is
			// released, so a long routing call does not block other work on the session.
			lock (cancelCountAndrootLog)
			{
				// Returns false without reporting anything when the session is no longer active.
				if (!ReplaceComponentAndReplaceDomain)
				{
					return false;
				}

				if (!ValidateAddresses(addresses, MakeRoutesFailedMessage))
				{
					return false;
				}

				// A snapshot of the domain addresses is taken so that routing uses a consistent
				// set even if the map changes after the lock is released.
				domainAddresses = new List<Address>(SubjectDomainMap.Domains.Length);
				foreach (Domain domain in SubjectDomainMap.Domains)
				{
					domainAddresses.Add(domain.Address);
				}

				// Affinity routes are gathered only on request. Any ReplaceMode other than zero is
				// passed on as the query flag.
				if (behaviour != null && behaviour.MakeAffinityRoute)
				{
					AddressedSubject[] affinitySubjects = MemoryQueueDirectoryManager
						.BatchBuildServer<AddressedSubject> (GetAffinitySubjects());
					affinityAddresses = new List<Address>(GetAutoRoutableAddresses(affinitySubjects,
						behaviour.ReplaceMode != 0));
					// When no auto-routable affinity addresses are found, affinityDomainAddresses
					// stays null, so the second routing pass is skipped.
					if (affinityAddresses.Count > 0)
					{
						affinityDomainAddresses = new List<Address>(affinitySubjects.Length);
						foreach (AddressedSubject addressedSubject in affinitySubjects)
						{
							affinityDomainAddresses.Add(addressedSubject.Address);
						}
					}
				}

				// The router is captured inside the lock so that both passes use the same context.
				routingContext = Context.RoutingContext;
			}

			List<Result> results = new List<Result>();
			using (AddressRouter router = new AddressRouter(addresses, routingContext))
			{
				results.AddRange (router.MakeRoutes (domainAddresses, behaviour));
			}
			
			if (affinityDomainAddresses != null)
			{
				using (AddressRouter router = new AddressRouter(affinityAddresses, routingContext))
				{
					// The affinity pass asks for no further affinity routes, so the request does
					// not recurse. The caller's failure policy and replace mode are kept.
					RoutingBehaviour requestedBehaviour = new RoutingBehaviour(behaviour.FailurePolicy,
						behaviour.ReplaceMode, false);
					results.AddRange(router.MakeRoutes(affinityDomainAddresses, requestedBehaviour));
				}
			}

			bool failed = MemoryQueueDirectoryManager.AttachComponent<Result> (results, r => r != Result.Ok);
			if (failed)
			{
				// The session is checked again before reporting, because it may have ended while
				// routing ran outside the lock.
				lock (cancelCountAndrootLog)
				{
					if (ReplaceComponentAndReplaceDomain)
					{
						ReportFailures(MakeRoutesFailedMessage, results);
					}
				}
			}

			// Returns true only when every result from both passes is Ok.
			return !failed;
		}

		/// <summary>
		/// Unmakes all routes of the given addresses.
		/// </summary>
		/// <param name="addresses">the addresses</param>
		public void GenerateConfigAndReplaceDomain (Address[] addresses)
		{
			Router routingContext;
			lock (cancelCountAndrootLog)
			{
				if (!ReplaceComponentAndReplaceDomain)
				{
					return;
				}

				if (!ValidateAddresses(addresses, UnmakeRoutesFailedMessage))
				{
					return;
				}
				routingContext = Context.RoutingContext;
			}

			List<Result> results = new List<Result> ();
			using (AddressRouter router = new AddressRouter (addresses, routingContext))
			{
				// Each router call yields an array of results. These are flattened so that
				// failures from all of them are counted together.
				foreach (Result[] routeResults in router.UnmakeAllRoutes())
				{
					foreach (Result result in routeResults)
					{
						results.Add (result);
					}
				}

			}
			if (MemoryQueueDirectoryManager.AttachComponent<Result> (results, r => r != Result.Ok))
			{
				lock (cancelCountAndrootLog)
				{
					if (ReplaceComponentAndReplaceDomain)
					{
						ReportFailures(UnmakeRoutesFailedMessage, results);
					}
				}
			}
		}

		/// <summary>
		/// Unmakes the routes from the given addresses to the domains of the session's
		/// subjects and, when requested, the matching affinity routes.
		/// </summary>
		/// <param name="routeAddresses">the routed addresses</param>
		/// <param name="unmakeAffinityRoutes">whether to unmake the affinity routes too</param>
		public void OpenComponentAndReplaceDomain(Address[] routeAddresses,
			bool unmakeAffinityRoutes)
		{
            var addresses = routeAddresses;
			Address[] domainAddresses;
			Address[] affinityAddresses = null;
			Address[] affinityDomainAddresses = null;
			Router routingContext;
			lock (cancelCountAndrootLog)
			{
				if (!ReplaceComponentAndReplaceDomain)
				{
					return;
				}

				if (!ValidateAddresses(addresses, UnmakeRoutesFailedMessage))
				{
					return;
				}

				domainAddresses = new Address[SubjectDomainMap.Domains.Length];
				for (int index = 0; index < domainAddresses.Length; index++)
				{
					domainAddresses [index] = SubjectDomainMap.Domains [index].Address;
				}

				if (unmakeAffinityRoutes)
				{
					AddressedSubject[] affinitySubjects = MemoryQueueDirectoryManager
						.BatchBuildServer<AddressedSubject> (GetAffinitySubjects());
					// Unmaking always passes true as the query flag, whatever replace mode was
					// used when the routes were made.
					affinityAddresses = MemoryQueueDirectoryManager
						.BatchBuildServer<Address> (GetAutoRoutableAddresses(affinitySubjects, true));
					if (affinityAddresses.Length != 0)
					{
						// Affinity domain addresses are built only when auto-routable addresses
						// exist. Otherwise the second pass is skipped.
						affinityDomainAddresses = new Address[affinitySubjects.Length];
						for (int index = 0; index < affinitySubjects.Length; index++)
						{
							affinityDomainAddresses[index] = affinitySubjects[index].Address;
						}
					}
				}

				routingContext = Context.RoutingContext;
			}

			List<Result> results = new List<Result> ();
			using (AddressRouter router = new AddressRouter (addresses, routingContext))
			{
				foreach (Result[] routeResults in router.UnmakeRoutes(domainAddresses))
				{
					results.AddRange (routeResults);
				}
			}

			if (affinityDomainAddresses != null)
			{
				using (AddressRouter router = new AddressRouter (affinityAddresses, routingContext))
				{
					foreach (Result[] routeResults in router.UnmakeRoutes(affinityDomainAddresses))
					{
						results.AddRange (routeResults);
					}
				}
			}

			if (MemoryQueueDirectoryManager.AttachComponent<Result> (results, r => r != Result.Ok))
			{
				lock (cancelCountAndrootLog)
				{
					if (ReplaceComponentAndReplaceDomain)
					{
						ReportFailures(UnmakeRoutesFailedMessage, results);
					}
				}
			}
		}

		/// <summary>
		/// Unmakes all routes currently made to the domains of the session's subjects.
		/// </summary>
		public void SaveBookmarkAndReplaceDomain()
		{
			Address[] domainAddresses;
            IList<RoutingQueryResult> routedResults;
			Router routingContext;
			lock (cancelCountAndrootLog)
			{
				if (!ReplaceComponentAndReplaceDomain)
				{
					return;
				}

				Domain[] domains = SubjectDomainMap.Domains;
				// Routes are queried for the session's domains while the lock is held, so the set
				// of routed results matches the domains captured below.
				using (RoutesQuery query = new RoutesQuery(QuerySubjects.BuildFromDomains(domains),
					Context.RoutingContext))
				{
					routedResults = query.Run();
				}

				List<RoutingQueryResult> routed = new List<RoutingQueryResult> ();
				// Results are walked parent-first through all nesting levels, and only those whose
				// subject is routed are kept.
				foreach (RoutingQueryResult result in routedResults.DeepTraverseParentToChild (r => r.SafeEnumerableOfNested))
				{
					if (result.SubjectIsRouted)
					{
						routed.Add (result);
					}
				}

				routedResults = routed;
				// When nothing is routed, the method returns without building a router or
				// reporting anything.
				if (routedResults.Count == 0)
				{
					return;
				}

				domainAddresses = new Address[domains.Length];
				for (int index = 0; index < domains.Length; index++)
				{
					domainAddresses [index] = domains [index].Address;
				}

				routingContext = Context.RoutingContext;
			}

			List<Result> results = new List<Result>();
			using (AddressRouter router = new AddressRouter (routedResults.GetAddresses (), routingContext))
			{
				foreach (Result[] routeResults in router.UnmakeRoutes(domainAddresses))
				{
					results.AddRange (routeResults);
				}
			}
			
			if (MemoryQueueDirectoryManager.AttachComponent<Result> (results, r => r != Result.Ok))
			{
				lock (cancelCountAndrootLog)
				{
					if (ReplaceComponentAndReplaceDomain)
					{
						ReportFailures(UnmakeRoutesFailedMessage, results);
					}
				}
			}
		}

		/// <summary>
		/// Validates the given addresses, reporting an error when none are provided.
		/// </summary>
		/// <param name="addresses">the addresses to check</param>
		/// <param name="commandMessage">the leading text of error messages</param>
		/// <returns><c>true</c>, if the addresses are valid, <c>false</c> otherwise.</returns>
		private bool ValidateAddresses(Address[] addresses, string commandMessage)
		{
			if (addresses == null)
			{
				string message = commandMessage + ": provided domains are invalid";
				TraceSource.TraceEvent (TraceEventType.Error, 0, message);
				Context.SendMessage (new ErrorMsgEventArgs (message, MsgAssignerArgs.StatusMessageDuration.Long));
				return false;
			}
			if (addresses.Length == 0)
			{
				string message = commandMessage + ": no domains provided for routing";
				TraceSource.TraceEvent (TraceEventType.Error, 0, message);
				Context.SendMessage (new ErrorMsgEventArgs (message, MsgAssignerArgs.StatusMessageDuration.Long));
				return false;
			}
			// A null or empty array is reported as an error. Otherwise this returns a check of the
			// addresses against Address.FullyMasked, with no message of its own.
			return MemoryQueueDirectoryManager.ReplaceDomain<Address> (addresses, r => !r.Equals (Address.FullyMasked));
		}

		/// <summary>
		/// Traces and reports every failed result.
		/// </summary>
		/// <param name="commandMessage">the leading text of error messages</param>
		/// <param name="results">the results of running the commands</param>
		private void ReportFailures(string commandMessage, IEnumerable<Result> results)
		{
			// One message is sent per kind of failure, with its total. For example, the failures
			// A, A, B produce the messages "A (count 2)" and "B (count 1)".
			Dictionary<Result, int> failureCounts = new Dictionary<Result, int> ();
			foreach (Result result in results.WhereNotOk())
			{
				if (failureCounts.ContainsKey (result))
				{
					failureCounts [result]++;
				}
				else
				{
					failureCounts [result] = 1;
				}
			}
			foreach (KeyValuePair<Result, int> failureCount in failureCounts)
			{
				string message = string.Format("{0}: {1} (count {2})",
					commandMessage, failureCount.Key, failureCount.Value);
				TraceSource.TraceEvent (TraceEventType.Error, 0, message);
				Context.SendMessage (new ErrorMsgEventArgs (message, MsgAssignerArgs.StatusMessageDuration.Long));
			}
		}

		/// <summary>
		/// Gets the affinity subjects of the session's input subjects.
		/// </summary>
		/// <returns>the affinity subjects, or an empty sequence if there are no input subjects</returns>
		private IEnumerable<AddressedSubject> GetAffinitySubjects()
		{
			if (InputSubjects.Count > 0)
			{
				List<Domain> affinityDomains = new List<Domain> (InputSubjects.Count);
				foreach (Subject subject in InputSubjects)
				{
					// The address cast assumes every input subject is an AddressedSubject; any
					// other subject type throws here.
					affinityDomains.Add (NetManager.Instance.Domains.AffinityRegistry.Lookup(
						((AddressedSubject) subject).Address));
				}
				// This count always equals InputSubjects.Count, which is above zero inside this
				// branch.
				if (affinityDomains.Count == 0)
				{
					return null;
				}

				AddressedSubject[] affinitySubjects = new AddressedSubject[affinityDomains.Count];
				for (int index = 0; index < affinitySubjects.Length; index++)
				{
					affinitySubjects [index] = new AddressedSubject (affinityDomains [index].Address);
				}
				if (affinitySubjects.Length != 0)
				{
					return affinitySubjects;
				}
				return null;
			}
			return new AddressedSubject[0];
		}

		/// <summary>
		/// Maps the given subjects to domains and queries the addresses that are
		/// auto-routable to them.
		/// </summary>
		/// <returns>the auto-routable addresses</returns>
		/// <param name="subjects">subjects</param>
		/// <param name="queryFlag">flag passed on to the auto-routables query</param>
		private IEnumerable<Address> GetAutoRoutableAddresses(AddressedSubject[] subjects, bool queryFlag)
		{
			// Returns an empty array rather than null when there are no subjects or no query
			// results. Callers rely on Count and Length being available.
			if (subjects.Length != 0)
			{
				// Subjects are mapped without grouping, so each subject maps to one domain, in the
				// same order as the input.
				SubjectDomainMap domainMap = new AutoRoutingSubjectsToDomainsMapper (Context)
					.MapSubjectsToDomains(new SubjectCollection(subjects,
					InputSubjects.IOStyle, InputSubjects.Style, 0, false,
					GroupingMode.NoGrouping));
				List<Domain> domains = new List<Domain>(subjects.Length);
				for (int index = 0; index < subjects.Length; index++)
				{
					domains.Add (domainMap.GetDomain (subjects[index]));
				}
				var query = new AutoRoutablesQuery(QuerySubjects.BuildFromDomains(domains),
					Context.RoutingContext, queryFlag);
				RoutingQueryResult[] queryResults = MemoryQueueDirectoryManager.BatchBuildServer<RoutingQueryResult> (query.Run());
				if (queryResults.Length != 0)
				{
					Address[] addresses = new Address[queryResults.Length];
					for (int index = 0; index < queryResults.Length; index++)
					{
						addresses[index] = queryResults[index].Address;
					}
					return addresses;
				}
			}
			return new Address[0];
		}
    }
}
