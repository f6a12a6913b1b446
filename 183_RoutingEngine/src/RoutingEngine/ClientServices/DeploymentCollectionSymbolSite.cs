/*
 * Carries out user-triggered making and unmaking of routes for the subjects in this store-scope
 * site's subject-to-domain map. Each public method follows the same three steps. First, under
 * RoutingOptionsLock, it checks LoadServerAndSaveStream, validates the addresses and copies the
 * domain addresses and the router context into locals. Then it runs AddressRouter calls outside
 * the lock and collects every Result. Last, if any result is not Ok, it takes the lock again and
 * reports the failures grouped by kind. For affinity routes, GetAffinitySubjects and
 * GetAutoRouteTargets supply a second set of sources and targets, which get their own routing
 * pass.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.RoutingEngine.ClientServices;
using System.Linq;

namespace RoutingEngine.ClientServices
{
  /// <summary>
  /// Provides a common interface and methodology for user directed routing actions affecting a collection of zero or more subjects.
  /// </summary>
  internal sealed class DeploymentCollectionSymbolSite : StoreScopeSymbolSite
  {
    #region Constants

    /// <summary>
    /// Prefixes for every error message this class sends, e.g. "Failed to make route(s): no domains
    /// provided for routing".
    /// </summary>
    private const string MakeRoutes   = "Failed to make route(s)";
    private const string UnmakeRoutes = "Failed to unmake route(s)";

    #endregion

    #region Constructors


    /// <summary>
    /// Adds no state of its own, so session, id and mapper are only used by the base class.
    /// </summary>
    internal DeploymentCollectionSymbolSite(ISessionContext session, int id, SubjectsToDomainsMapper mapper) : base(session, id, mapper)
    {
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// User-triggered action that routes subjects to a list of subject's associated domain addresses.
    /// </summary>
    /// <param name="domainAddresses">Domain Addresses to route to.  These aren't necessarily the Destination Address of the subjects themselves.</param>
    /// <param name="behaviour">Routing behaviour.  When it requests an affinity route, routes are also made from the affinity addresses.</param>
    /// <returns>True if every route was made.</returns>
    public bool MakeSubjectRoutes(Address[] domainAddresses, RoutingBehaviour behaviour = null)
    {
      // Locals are declared outside the lock so values captured inside it can be used by the
      // routing steps after it is released.
      Address[]         sources               = domainAddresses;
      List<Address>     subjectAddresses     = null;
      List<Address>     affinityAddresses = null;
      List<Address>     affinitySubjectAddresses   = null;
      Router                  router = null;
      List<Result> results        = null;
      bool                    failed;

      // Only reading shared state happens under the lock; the AddressRouter calls below run
      // unlocked.
      lock (RoutingOptionsLock)
      {
        if (!LoadServerAndSaveStream)
          return false;

        // Returns false for a null array, an empty array or any FullyMasked address, but only the
        // first two cases send a user message.
        if (!ValidateAddresses(sources, MakeRoutes))
          return false;

        SubjectDomainMap   routingTable = SubjectDomainMap;

        if (routingTable == null)
          return false;

        // The map's domain addresses are the routing targets, while the caller's addresses are the
        // sources given to AddressRouter.
        subjectAddresses     = new List<Address>(routingTable.Domains.Length);

        foreach (Domain domain in routingTable.Domains)
          subjectAddresses.Add(domain.Address);

        // The affinity pass needs a non-null behaviour that requests it; with a null behaviour
        // only the first pass runs.
        if (behaviour != null && behaviour.MakeAffinityRoute)
        {
          AddressedSubject[] affinitySubjects = GetAffinitySubjects().ToArray();

          // A nonzero ReplaceMode becomes the replace flag of the auto-routable query.
          affinityAddresses       = new List<Address>(GetAutoRouteTargets(affinitySubjects, behaviour.ReplaceMode != 0));

          // affinitySubjectAddresses stays null when no targets are found, and that null is what
          // skips the second routing pass.
          if (affinityAddresses.Count > 0)
          {
            affinitySubjectAddresses = new List<Address>(affinitySubjects.Length);

            foreach (AddressedSubject affinitySubject in affinitySubjects)
            {
              affinitySubjectAddresses.Add(affinitySubject.Address);
            }

          }

        }

        router = Context.RoutingContext;

      }


      results = new List<Result>();

      using (AddressRouter addressRouter = new AddressRouter(sources, router))
      {
        // Each pass gets its own AddressRouter, disposed when the using block ends.
        results.AddRange(addressRouter.MakeRoutes(subjectAddresses, behaviour)); // Makes routes to domains
      }


      // Reaching this branch implies behaviour was non-null, so dereferencing it below is covered
      // by the check at the assignment.
      if (affinitySubjectAddresses != null)
      {

        using (AddressRouter affinityRouter = new AddressRouter(affinityAddresses, router))
        {
          // Copies FailurePolicy and ReplaceMode from the caller's behaviour and passes false as
          // the third constructor argument.
          RoutingBehaviour affinityBehavior = new RoutingBehaviour(behaviour.FailurePolicy, behaviour.ReplaceMode, false);

          // Here the affinity targets act as sources and the affinity subjects' own addresses are
          // the targets.
          results.AddRange(affinityRouter.MakeRoutes(affinitySubjectAddresses, affinityBehavior)); // Makes routes to affinity addresses
        }

      }

      // An empty result list counts as success, so the method then returns true.
      failed = results.Any(result => result != Result.Ok);

      if (failed)
      {
        // The lock was released during routing, so LoadServerAndSaveStream is checked again before
        // reporting.
        lock (RoutingOptionsLock)
        {
          if (LoadServerAndSaveStream)
            ReportFailures(MakeRoutes, results);

        }

      }
      return !failed;
    }


    /// <summary>
    /// User-triggered action that unroutes subjects from a list of subject's associated domain addresses.
    /// </summary>
    /// <param name="domainAddresses">Domain Addresses to unroute from.  These aren't the Destination Address of the subjects themselves, but the "affinity addresses" that describe the address space the subjects were previously routed to.</param>
    public void UnmakeAllRoutes(Address[] domainAddresses)
    {
      Router                   router;
      List<Result> results;

      lock (RoutingOptionsLock)
      {
        if (!LoadServerAndSaveStream)
          return;

        if (!ValidateAddresses(domainAddresses, UnmakeRoutes))
          return;

        router = Context.RoutingContext;
      }

      results = new List<Result>();

      using (AddressRouter addressRouter = new AddressRouter(domainAddresses, router))
      {
        // UnmakeAllRoutes yields arrays of results; they are flattened into one list for
        // reporting.
        foreach (Result[] immediateFailures in addressRouter.UnmakeAllRoutes()) // Unroutes all routes targeting affinity address.
          foreach (Result immediateFailure in immediateFailures)
            results.Add(immediateFailure);

      }

      // Failures surface only as messages, because this method returns nothing.
      if (results.Any(result => result != Result.Ok))
        lock (RoutingOptionsLock)

          if (LoadServerAndSaveStream)
            ReportFailures(UnmakeRoutes, results);

    }


    /// <summary>
    /// User-triggered action that unroutes subject routes for subjects from a list of subject's associated domain addresses.
    /// </summary>
    /// <param name="domainAddresses">Domain Addresses to unroute from.  These aren't the Destination Address of the subjects themselves, but their associated domain addresses.</param>
    /// <param name="unmakeAffinityRoutes">Whether to unroute routes made by the route to the affinity address.</param>
    public void UnmakeSubjectRoutes(Address[] domainAddresses, bool unmakeAffinityRoutes)
    {
      Address[]         sources               = domainAddresses;
      Address[]         subjectAddresses              = null;
      Address[]         affinityAddresses = null;
      Address[]         affinitySubjectAddresses  = null;
      Router                  router = null;
      List<Result> results        = null;

      lock (RoutingOptionsLock)
      {
        if (!LoadServerAndSaveStream)
          return;

        if (!ValidateAddresses(sources, UnmakeRoutes))
          return;

        SubjectDomainMap   routingTable = SubjectDomainMap;
        if (routingTable == null)
          return;

        // An array is filled index by index here, in the same order as routingTable.Domains.
        subjectAddresses   = new Address[routingTable.Domains.Length];

        for (int j = 0; j < subjectAddresses.Length; j++)
          subjectAddresses[j] = routingTable.Domains[j].Address;

        if (unmakeAffinityRoutes)
        {
          AddressedSubject[] affinitySubjects = GetAffinitySubjects().ToArray();

          // Unlike MakeSubjectRoutes, the query always passes replace as true.
          affinityAddresses       = GetAutoRouteTargets(affinitySubjects, true).ToArray();

          // With no targets, affinitySubjectAddresses remains null and the affinity unrouting
          // below is skipped.
          if (affinityAddresses.Length != 0)
          {
            affinitySubjectAddresses = new Address[affinitySubjects.Length];

            for (int j = 0; j < affinitySubjects.Length; j++)
              affinitySubjectAddresses[j] = affinitySubjects[j].Address;

          }

        }

        router = Context.RoutingContext;

      }

      results  = new List<Result>();

      using (AddressRouter addressRouter = new AddressRouter(sources, router))
        foreach (Result[] j in addressRouter.UnmakeRoutes(subjectAddresses, "UnmakeSubjectRoutes"))
          results.AddRange(j);


      if (affinitySubjectAddresses != null)
      {
        using (AddressRouter addressRouter = new AddressRouter(affinityAddresses, router))
          foreach (Result[] j in addressRouter.UnmakeRoutes(affinitySubjectAddresses, "unmaking affinity route"))
            results.AddRange(j);

      }


      if (results.Any(result => result != Result.Ok))
        lock (RoutingOptionsLock)

          if (LoadServerAndSaveStream)
            ReportFailures(UnmakeRoutes, results);

    }


    /// <summary>
    /// User-triggered action that unroutes every routed subject of the subject's associated domains.
    /// </summary>
    public void UnmakeAllSubjectRoutes()
    {
      Address[]                domainAddresses;
      IList<RoutingQueryResult>   queryResults;
      Router                      router;
      List<Result>         results;

      lock (RoutingOptionsLock)
      {
        if (!LoadServerAndSaveStream)
          return;

        // A null map and a map with null Domains both end the method silently.
        Domain[] inputSubjects = SubjectDomainMap?.Domains;

        if (inputSubjects == null)
          return;

        List<RoutingQueryResult> routedResults;

        // The query runs while the lock is held and is disposed right after Run.
        using (RoutesQuery query = new RoutesQuery(QuerySubjects.BuildFromDomains(inputSubjects), Context.RoutingContext))
          queryResults = query.Run();


        routedResults = new List<RoutingQueryResult>();

        // Walks the result tree from parents to nested children and keeps only the entries whose
        // subject is routed.
        foreach (RoutingQueryResult queryResult in queryResults.DeepTraverseParentToChild(resultCollection => resultCollection.SafeEnumerableOfNested))
          if (queryResult.SubjectIsRouted)
            routedResults.Add(queryResult);

        queryResults = routedResults;


        // With nothing routed, the method returns without sending any message.
        if (queryResults.Count == 0)
          return;

        domainAddresses = new Address[inputSubjects.Length];

        for (int j = 0; j < inputSubjects.Length; j++)
          domainAddresses[j] = inputSubjects[j].Address;

        router = Context.RoutingContext;

      }

      results    = new List<Result>();

      // The direction is reversed compared to the other methods: the routed results' addresses are
      // the sources and the map's domain addresses are the targets to unroute.
      using (AddressRouter addressRouter = new AddressRouter(queryResults.GetAddresses(), router))
        foreach (Result[] immediateFailures in addressRouter.UnmakeRoutes(domainAddresses, "UnmakeAllSubjectRoutes"))
          results.AddRange(immediateFailures);


      if (results.Any(result => result != Result.Ok))
        lock (RoutingOptionsLock)

          if (LoadServerAndSaveStream)
            ReportFailures(UnmakeRoutes, results);

    }

    #endregion

    #region Auxiliary Methods

    private bool ValidateAddresses(Address[] addresses, string operation)
    {
      if (addresses == null)
      {
        string message = operation + ": provided domains are invalid";

        TraceSource.TraceEvent(TraceEventType.Error, 0, message);
        Context.SendMessage(new ErrorMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long_5Seconds));
        return false;
      }

      if (addresses.Length == 0)
      {
        string message = operation + ": no domains provided for routing";

        TraceSource.TraceEvent(TraceEventType.Error, 0, message);
        Context.SendMessage(new ErrorMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long_5Seconds));
        return false;
      }

      // A FullyMasked address fails validation without a trace or message; the caller just
      // returns.
      return addresses.All(address => !address.Equals(Address.FullyMasked));

    }

    /// <summary>
    /// Traces and sends one message per distinct non-Ok result.
    /// </summary>
    private void ReportFailures(string operation, IEnumerable<Result> results)
    {
      Dictionary<Result, int> failureCounts = new Dictionary<Result, int>();

      // One message is sent per kind of failing result, with that kind's total. For example,
      // three identical failures produce one message with count 3.
      foreach (Result failure in results.WhereNotOk())
      {
        if(failureCounts.ContainsKey(failure))
          failureCounts[failure]++;

        else
          failureCounts[failure] = 1;
      }

      foreach (KeyValuePair<Result, int> failureCount in failureCounts)
      {
        // For example, two failures of one kind give "Failed to unmake route(s): <result> (count
        // 2)".
        string message = $"{operation}: {failureCount.Key} (count {failureCount.Value})";

        TraceSource.TraceEvent(TraceEventType.Error, 0, message);
        Context.SendMessage(new ErrorMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long_5Seconds));
      }

    }

    /// <summary>
    /// Builds one affinity subject per input subject from the affinity registry; with no input
    /// subjects it returns an empty array.
    /// </summary>
    private IEnumerable<AddressedSubject> GetAffinitySubjects()
    {
      if (InputSubjects.Count <= 0)
        return new AddressedSubject[0];

      List<Domain> affinityDomains = new List<Domain>(InputSubjects.Count);

      foreach (AddressedSubject inputSubject in InputSubjects)
        affinityDomains.Add(NetManager.Instance.Domains.AffinityRegistry.Lookup(inputSubject.Address));

      if (affinityDomains.Count == 0)
        return null;

      AddressedSubject[] affinitySubjects = new AddressedSubject[affinityDomains.Count];

      for (int j = 0; j < affinitySubjects.Length; j++)
        affinitySubjects[j] = new AddressedSubject(affinityDomains[j].Address);

      if (affinitySubjects.Length != 0)
        return affinitySubjects;

      return null;

    }

    /// <summary>
    /// Maps the subjects to domains with the auto-routing mapper, then queries which targets can be
    /// auto-routed to from those domains.
    /// </summary>
    private IEnumerable<Address> GetAutoRouteTargets(AddressedSubject[] subjects, bool replace)
    {
      if (subjects.Length != 0)
      {
        // The collection reuses the input subjects' IOStyle and Style and groups by group and
        // address.
        SubjectDomainMap    routingTable = new AutoRoutingSubjectsToDomainsMapper(Context)
          .MapSubjectsToDomains(new SubjectCollection(subjects, InputSubjects.IOStyle, InputSubjects.Style, 0, false, GroupingMode.SortByGroupAndAddress));

        List<Domain> domains = new List<Domain>(subjects.Length);

        // One domain per subject, in subject order, taken from the map just built.
        for (int j = 0; j < subjects.Length; j++)
          domains.Add(routingTable.GetDomain(subjects[j]));

        AutoRoutablesQuery      query = new AutoRoutablesQuery(QuerySubjects.BuildFromDomains(domains), Context.RoutingContext, replace);
        // Only the Target of each auto-routable result is kept.
        Address[]                targets       = query.Run().Select(route => route.Target).ToArray();

        if (targets.Length != 0)
          return targets;

      }

      // Both the no-subjects case and the no-targets case return an empty array, never null, so
      // callers can call ToArray or copy it into a list directly.
      return new Address[0];

    }

    #endregion

  }
}
