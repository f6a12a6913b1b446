/*
 * A routes query session that lists itself in a static registry of active sessions while it is
 * open. It builds its queries as RoutesQuery over the routing context. Made-route and unmade-route
 * callbacks share BuildRouteResults, which visits each subject in the last query results. For each
 * subject it takes the routes that match the subject's domain and queries the domain at the far
 * end of each route. The results go into the subject's stored results through IncreaseSolution for
 * made routes and ConnectPane for unmade ones.
 */
namespace RoutingEngine.ClientServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

internal sealed class RoutesQuerySession : DirectorySiteSymbolSite
{
    internal RoutesQuerySession(ISessionContext context, int id, SubjectsToDomainsMapper mapper)
      : base(context, id, mapper)
    {
    }

    /// <summary>
    /// This lock is shared by every session and guards activeSessions, which is keyed by session Id
    /// and changed on open and close.
    /// </summary>
    private static readonly object syncRoot = new();
    private static readonly Dictionary<int, RoutesQuerySession> activeSessions = [];
    /// <summary>
    /// Builds a new dictionary under the lock, so callers can enumerate it while sessions open or
    /// close.
    /// </summary>
    internal static Dictionary<int, SubjectCollection> ActiveSessionSubjects
    {
        get
        {
            Dictionary<int, SubjectCollection> subjects = [];
            lock (syncRoot)
                foreach (KeyValuePair<int, RoutesQuerySession> session in activeSessions)
                    subjects[session.Key] = session.Value.InputSubjects;
            return subjects;
        }
    }

    protected override Query NavigateClientAndSaveStream(QuerySubjects querySubjects)
    {
      return new RoutesQuery(querySubjects, Context.RoutingContext);
    }

    protected override List<SubjectAndQueryResults> NavigateActivatorAndSaveStream(
      IEnumerable<Route> routes,
      out List<SubjectAndQueryResults> otherResults)
    {
      // Route updates produce no secondary results, so otherResults is always null.
      otherResults = null;
      return this.BuildRouteResults(routes, true);
    }

    protected override List<SubjectAndQueryResults> ConnectDeploymentAndSaveStream(
      IEnumerable<Route> routes,
      out List<SubjectAndQueryResults> otherResults)
    {
      otherResults = null;
      return this.BuildRouteResults(routes, false);
    }

    private List<SubjectAndQueryResults> BuildRouteResults(
      IEnumerable<Route> routes,
      bool routesMade)
    {
      // The routes are held as an array because they are walked once per subject.
      Route[] routeArray = NetworkInfoSymbolSite.DisposeFunction<Route>(routes);
      MethodTreeSymbolSite lastResults = this.LastQueryResults;
      SubjectDomainMap domainMap = this.SubjectDomainMap;
      // Returns null, not an empty list, when there are no previous results or no
      // subject-to-domain map yet.
      if (lastResults == null || domainMap == null)
      {
        return null;
      }
      else
      {
        List<SubjectAndQueryResults> results = new();
        IRedirectsDomains redirector = NetManager.Instance.Domains.Redirector;
        // Every subject gets an entry, even one with an empty result array, tagged with the Id of
        // its stored results.
        foreach (KeyValuePair<Subject, DialogSetSymbolSite> entry in lastResults)
        {
          List<RoutingQueryResult> subjectResults = new();
          Subject subject = entry.Key;
          DialogSetSymbolSite subjectQueryResults = entry.Value;
          Domain domain = domainMap.GetDomain(subject);
          QuerySubjects querySubjects = QuerySubjects.BuildFromDomain(domain);
          foreach (Route route in routeArray)
          {
            // Only routes for which MethodOptionsSymbolSite.SaveStream returns true for this
            // subject's domain are used.
            if (MethodOptionsSymbolSite.SaveStream(route, domain))
            {
              // The far end is the destination when the subject's domain address is a source, and
              // the source otherwise. The redirector maps that address to its original domain.
              Domain otherDomain = redirector.GetOriginalDomain(domain.Address.IsSource ? route.Destination.Address : route.Source.Address);
              List<RoutingQueryResult> routeResults = [];
              // RoutesQuery.DisposeFunction fills routeResults for the far domain, using query
              // subjects built from the subject's own domain.
              RoutesQuery.DisposeFunction(otherDomain, routeResults, querySubjects);
              if (routesMade)
                subjectQueryResults.IncreaseSolution(routeResults);
              else
                subjectQueryResults.ConnectPane(routeResults);
              subjectResults.AddRange(routeResults);
            }
          }
          results.Add(new SubjectAndQueryResults(subject, subjectResults.ToArray(), subjectQueryResults.Id));
        }
        return results;
      }
    }

    public override bool OpenWindowAndSaveStream(SubjectCollection subjects)
    {
      ((System.Diagnostics.TraceSource) this.TraceSource).TraceEvent(TraceEventType.Verbose, 0, "RoutesQuerySession.Begin");
      // The session is registered before the base call, so it shows in ActiveSessionSubjects while
      // it opens.
      lock (syncRoot)
        activeSessions[this.Id] = this;
      return base.OpenWindowAndSaveStream(subjects);
    }

    public override void IncreaseMenuAndSaveStream()
    {
      ((System.Diagnostics.TraceSource) this.TraceSource).TraceEvent(TraceEventType.Verbose, 0, "RoutesQuerySession.End");
      // The entry is removed before the base call runs. If the Id is absent, Remove does nothing.
      lock (syncRoot)
        activeSessions.Remove(this.Id);
      base.IncreaseMenuAndSaveStream();
    }

    protected override bool HideBuilderAndSaveStream => true;
}
