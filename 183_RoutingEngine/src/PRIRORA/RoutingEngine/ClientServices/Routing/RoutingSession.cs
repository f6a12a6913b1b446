using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Collections;


namespace PRIRORA.RoutingEngine.ClientServices.Routing
{
  /// <summary>
  /// Each public operation validates and copies shared state under m_dataLock, calls the router
  /// outside the lock, and takes the lock again only to publish errors.
  /// </summary>
  public sealed class RoutingSession : Session
  {
    private const string MakeRoutesContext = "Failed to make route(s)";
    private const string UnmakeRoutesContext = "Failed to unmake route(s)";


    internal RoutingSession (ISessionContext context, SubjectsToDomainsMapper mapper) : base (context, mapper) { /*empty*/ }


    public bool MakeRoutes (Address[] addresses, RoutingBehaviour routingBehaviour = null)
    {
      Address[] resetAddresses;
      Address[] affinityAddresses = null;
      Address[] affinityRouterAddresses = null;
      IRoutingContext routingContext;

      Result[] makeResult;

      bool errorsOccurred;

      //
      // Subject affinity unmaking and making can be combined in a single
      // router session if we can calculate both the resetAddresses and affinityRouterAddresses
      // addresses before sending make requests, which is done below in the event of an affinity route making mode.
      // We populate the former here and the latter below if required.
      //
      lock(m_dataLock)
      {
        // Returns without publishing any error message.
        if (!CleanOptionsAndPublishLine)
          return false;


        //
        // Subject affinity is a routing behaviour mode that covers
        // route synchronisation on the provided domains with subject
        // affinity routing reinforced. It is different to calling
        // UnmakeSubjectAffinity() followed by a single-phase
        // MakeRoutes() since it allows for the finer granularity
        // necessary for ensuring that all routes are canceled before new ones are created.
        //
        if (!ValidateAddresses (addresses, MakeRoutesContext))
          return false;

        // Reset addresses come from every domain in the session map, not only from the given
        // addresses.
        resetAddresses = SubjectDomainMap.Domains.Select (domain => domain.Address).ToArray();


        if (routingBehaviour != null && routingBehaviour.MakeAffinityRoute)
        {
          AddressedSubject[] currentSubjects = GetAffinitySubjects().ToArray();

          // The caller's Replace flag decides which affinity routes the query returns;
          // UnmakeSubjectRoutes always passes true.
          affinityRouterAddresses = GetAffinityAddresses (currentSubjects, routingBehaviour.Replace).ToArray();
          if (affinityRouterAddresses.Length > 0)
            affinityAddresses = currentSubjects.Select (subject => subject.Address).ToArray();
        }

        // Captured under the lock so the routers, which run outside it, all use the same routing
        // context.
        routingContext = Context.RoutingContext;
      }


      //
      // Run router functions outside Session lock in so that we don't block other session function calls
      //
      using (AddressRouter router = new AddressRouter (addresses, routingContext))
        makeResult = router.MakeRoutes (resetAddresses, routingBehaviour);

      // Set only when affinity router addresses were found, so null means the affinity phase is
      // skipped.
      if (affinityAddresses != null)
        using (AddressRouter router = new AddressRouter (affinityRouterAddresses, routingContext))
        {
          // Copies the caller's failure policy and replace flag; routingBehaviour cannot be null
          // here because affinityAddresses is only set when it is non-null.
          RoutingBehaviour affinityBehaviour = new RoutingBehaviour (routingBehaviour.FailurePolicy, routingBehaviour.Replace, false);
          makeResult = makeResult.Concat (router.MakeRoutes (affinityAddresses, affinityBehaviour)).ToArray();
        }


      // Covers results from both the main and the affinity phase.
      errorsOccurred = makeResult.Any (result => result != Result.Ok);
      if (errorsOccurred)
        lock (m_dataLock)
        {
          // The lock was released while the routers ran, so this is checked again; if it no longer
          // holds, no errors are published but the method still returns false.
          if (CleanOptionsAndPublishLine)
          {
            PublishErrors (MakeRoutesContext, makeResult);
          }
        }


      // True only when every result is Ok, which includes an empty result set.
      return !errorsOccurred;
    }


    /// <summary>
    /// Removes every route for the given addresses. Unlike the subject variants, it passes no reset
    /// addresses.
    /// </summary>
    public void UnmakeRoutes (Address[] addresses)
    {
      IRoutingContext routingContext;
      Result[] unmakeResult;

      //
      // Unmake the given route identified by addresses
      //
      lock(m_dataLock)
      {
        if (!CleanOptionsAndPublishLine)
          return;
        if (!ValidateAddresses (addresses, UnmakeRoutesContext))
          return;

        // Captured under the lock so the router below runs outside it.
        routingContext = Context.RoutingContext;
      }


      // UnmakeAllRoutes yields nested result sets, which are flattened so each one can be checked.
      using (AddressRouter router = new AddressRouter (addresses, routingContext))
        unmakeResult = router.UnmakeAllRoutes().SelectMany (results => results).ToArray();

      if (unmakeResult.Any (result => result != Result.Ok))
        lock(m_dataLock)
        {
          if (CleanOptionsAndPublishLine)
          {
            PublishErrors (UnmakeRoutesContext, unmakeResult);
          }
        }
    }


    /// <summary>
    /// When unmakeAffinityRoutes is set, routes for the affinity subjects are removed in a second
    /// router pass.
    /// </summary>
    public void UnmakeSubjectRoutes (Address[] addresses, bool unmakeAffinityRoutes)
    {
      Address[] resetAddresses;
      Address[] affinityAddresses = null;
      Address[] affinityRouterAddresses = null;
      IRoutingContext routingContext;
      Result[] unmakeResult;

      //
      // Unmaking subject routes is subsumed under the action of UnmakeRoutes only
      // once the corresponding addresses to unmake are known. So, this function
      // acts in two phases:
      // 1. Calculate the set of corresponding addresses for the given domains (or subject affinity if unmaking affinity as well).
      // 2. Call the underlying UnmakeRoutes() function on the aforementioned addresses.
      //
      lock(m_dataLock)
      {
        if (!CleanOptionsAndPublishLine)
          return;
        if (!ValidateAddresses (addresses, UnmakeRoutesContext))
          return;


        resetAddresses = SubjectDomainMap.Domains.Select (domain => domain.Address).ToArray();

        //
        // If unmaking subject affinity as well, obtain the affinity addresses by first generating
        // the corresponding affinity subjects from the given domains to unmake. The affinity subjects
        // (which may be more than the given domains) provide us with the remaining corresponding addresses
        // that we previously have not determined using the given domains.
        //
        if (unmakeAffinityRoutes)
        {
          AddressedSubject[] currentSubjects = GetAffinitySubjects().ToArray();

          // Replace is always true here, so affinity routes are looked up regardless of any
          // caller's behaviour.
          affinityRouterAddresses = GetAffinityAddresses (currentSubjects, replace: true).ToArray();
          if (affinityRouterAddresses.Length > 0)
            affinityAddresses = currentSubjects.Select (subject => subject.Address).ToArray();
        }

        // Captured under the lock so both router phases below use the same context.
        routingContext = Context.RoutingContext;
      }


      //
      // Subsumed functionality of UnmakeRoutes
      //
      using (AddressRouter router = new AddressRouter (addresses, routingContext))
        unmakeResult = router.UnmakeRoutes (resetAddresses).SelectMany (results => results).ToArray();

      // Runs only when step 1 found affinity router addresses.
      if (affinityAddresses != null)
        using (AddressRouter router = new AddressRouter (affinityRouterAddresses, routingContext))
          unmakeResult = unmakeResult.Concat (router.UnmakeRoutes (affinityAddresses).SelectMany (results => results)).ToArray();


      if (unmakeResult.Any (result => result != Result.Ok))
        lock(m_dataLock)
        {
          if (CleanOptionsAndPublishLine)
          {
            PublishErrors (UnmakeRoutesContext, unmakeResult);
          }
        }
    }


    /// <summary>
    /// Works from the session's own domain map, so it takes no addresses.
    /// </summary>
    public void UnmakeAllSubjectRoutes()
    {
      Address[] resetAddresses;
      RoutingQueryResult[] routes;
      IRoutingContext routingContext;

      Result[] unmakeResult;

      //
      // Unmake all subject routes as per the following steps:
      // 1. Resolve the subjects from the given domains
      //
      // 2. Query all parent and child routes for the prior set of subjects using query handles
      //
      // 3. Collect all addresses from the prior routes
      //
      // 4. Unmake the prior routes using a new router
      //
      lock(m_dataLock)
      {
        if (!CleanOptionsAndPublishLine)
          return;


        Domain[] domains = SubjectDomainMap.Domains;


        //
        // Get the queried routes for the input subjects subset of domains.
        //
        using (QuerySubjects query = QuerySubjects.BuildFromDomains (domains, Context.RoutingContext))
        using (RoutesQuery routesQuery = new RoutesQuery (query, Context.RoutingContext))
        {
          // ToArray runs the query while both query objects are still alive, before the using
          // blocks dispose them.
          routes = routesQuery.Run().ToArray();
        }

        //
        // Walk over all the parent and child query results to determine all addresses in use.
        // Note that we need to be more cohesive than initially planned and examine all queried query results
        // in the event of a child subject that does not overlap the initial input subjects from which
        // the domains were resolved.
        //
        // This is the process even in situations where the queried domains may have been resolved from
        // parent subjects in the initial domain resolution process. This is since subscribers wishing
        // to listen to a root subject may be doing so as part of a *.*... wildcard child subject.
        //
        routes = routes.DeepTraverseParentToChild (route => route.SafeEnumerableOfNested).Where (route => route.SubjectIsRouted).ToArray();


        //
        // If there are no active routes, then there is no need to call
        // down to the router service to unmake them in the next stage.
        //
        if (routes.Length == 0)
        {
          // With no routed subjects, no router is created and nothing is published.
          return;
        }


        //
        // Get the complete possible set of addresses to unmake.
        //
        // This last step is needed because there will be more addresses being
        // used than those specified by the subject query result in complex cases
        // of wildcard subject registration. As a result, all possible routes must
        // be passed to the router service for determination of the actual set of active
        // addresses in use by the current system.
        //
        resetAddresses = domains.Select (domain => domain.Address).ToArray();


        // Captured under the lock, as in the other methods, for the router call below.
        routingContext = Context.RoutingContext;
      }


      // The router is built from the addresses of the routed query results, not from caller input.
      using (AddressRouter router = new AddressRouter (routes.GetAddresses(), routingContext))
        unmakeResult = router.UnmakeRoutes (resetAddresses).SelectMany (results => results).ToArray();

      if (unmakeResult.Any (result => result != Result.Ok))
        lock(m_dataLock)
        {
          if (CleanOptionsAndPublishLine)
          {
            PublishErrors (UnmakeRoutesContext, unmakeResult);
          }
        }
    }


    /// <summary>
    /// Null or empty input is logged and sent to the user. An input containing Address.FullyMasked
    /// fails without any message.
    /// </summary>
    private bool ValidateAddresses (Address[] addresses, string caption)
    {
      if (addresses == null)
      {
        string errorMessage = $"{caption}: provided domains are invalid";

        TraceSource.TraceEvent (TraceEventType.Error, 0, errorMessage);
        Context.SendMessage (new ErrorMsgEventArgs (errorMessage));



        return false;
      }

      if (addresses.Length == 0)
      {
        string errorMessage = $"{caption}: no domains provided for routing";

        TraceSource.TraceEvent (TraceEventType.Error, 0, errorMessage);
        Context.SendMessage (new ErrorMsgEventArgs (errorMessage));



        return false;
      }

      // A single fully masked address rejects the whole batch.
      return addresses.All (address => !address.Equals (Address.FullyMasked));
    }


    private void PublishErrors (string caption, IEnumerable<Result> results)
    {
      // Results are grouped by value, so Ok, A, A, B gives "caption: A (count 2)" and "caption: B
      // (count 1)".
      foreach (IGrouping<Result, Result> group in results.WhereNotOk().GroupBy (result => result))
      {
        string errorMessage = $"{caption}: {group.Key} (count {group.Count()})";

        TraceSource.TraceEvent (TraceEventType.Error, 0, errorMessage);
        Context.SendMessage (new ErrorMsgEventArgs (errorMessage));
      }
    }


    /// <summary>
    /// Maps each input subject to its affinity domain, then wraps that domain's address in a new
    /// subject. An empty input gives an empty sequence.
    /// </summary>
    private IEnumerable<AddressedSubject> GetAffinitySubjects()
    {
      AddressedSubject[] addressedSubjects = InputSubjects.Select (subject => subject as AddressedSubject).ToArray();
      if (addressedSubjects.Length == 0)
        return Enumerable.Empty<AddressedSubject>();


      Domain[] domains = addressedSubjects.Select (LookupAffinityDomain).ToArray();
      if (domains.Length == 0)
        return Enumerable.Empty<AddressedSubject>();


      AddressedSubject[] affinitySubjects = domains.Select (domain => new AddressedSubject (domain.Address)).ToArray();
      if (affinitySubjects.Length == 0)
        return Enumerable.Empty<AddressedSubject>();


      return affinitySubjects;
    }


    /// <summary>
    /// An empty subject array returns early and builds no mapper or query.
    /// </summary>
    private IEnumerable<Address> GetAffinityAddresses (AddressedSubject[] subjects, bool replace)
    {
      if (subjects.Length == 0)
        return Enumerable.Empty<Address>();


      //
      // Calculate suitable wildcard subjects to resolve using routing service information as follows:
      // 1. Create a new subject to domain mapper that is able to generate wildcard subjects
      //    based on the active routing service information.
      //
      // 2. Use this mapper to generate suitable wildcard subjects from the given input filtered subjects
      //    using the active routing service information.
      //
      SubjectDomainMap augmentedSubjects = new AutoRoutingSubjectsToDomainsMapper (Context).MapSubjectsToDomains (
          new SubjectCollection (subjects, InputSubjects.IOStyle, InputSubjects.Style));


      // This process is aimed at emulating inter-session subject affinity.
      // Example: Session A publishes a subject X on domain Dx. The parent session
      // publishes a subject X.Y on domain Dy as a result of subject affinity and
      // wildcard processing. Following this, a new session is started. Since this
      // new session does not know what the above parent subject is, it needs to query
      // for all possible parents under X to be able to infer that the wider system
      // has taken subject affinity and wildcard routing into account.


      RoutingQueryResult[] result;
      using (QuerySubjects querySource = QuerySubjects.BuildFromDomains (subjects.Select (augmentedSubjects.GetDomain), Context.RoutingContext))
      using (AutoRoutablesQuery routablesQuery = new AutoRoutablesQuery (querySource, Context.RoutingContext, replace, false))
      {
        result = routablesQuery.Run().ToArray();
      }
      // Returns one address per query result, or an empty sequence when there are none.
      return result.Length > 0 ? result.Select (route => route.Address) : Enumerable.Empty<Address>();
    }


    private Domain LookupAffinityDomain (AddressedSubject subject)
    {
      return Context.RoutingContext.NetManager.Domains.AffinityRegistry.Lookup (subject.Address);
    }
  }
}
