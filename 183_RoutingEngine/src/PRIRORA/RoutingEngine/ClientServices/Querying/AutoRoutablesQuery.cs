using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Querying {

  /// <summary>
  /// Query for obtaining auto-routable routes.
  /// </summary>
  public class AutoRoutablesQuery {
    #region Construction

    /// <summary>
    /// Creates a new instance of <see cref="AutoRoutablesQuery"/>.
    /// </summary>
    /// <param name="subjects">The subjects whose routing domains are to
    ///   be queried.
    /// </param>
    /// <param name="router">The <see cref="Router"/> to use to perform the
    ///   query.
    /// </param>
    /// <param name="ignoreExistingRoutes">Determines whether or not existing
    ///   routes must be ignored when executing this query.
    /// </param>
    public AutoRoutablesQuery(QuerySubjects subjects, Router router,
                              bool ignoreExistingRoutes = false)
    {
      // Both arguments are required; Filters is built from Subjects, so the subjects must be set
      // before it.
      PriroraAssert.Assert(subjects != null, "subjects is null");
      PriroraAssert.Assert(router != null, "router is null");
      Subjects = subjects;
      Filters = new QueryFilters(Subjects);
      Router = router;
      m_ignoreExistingRoutes = ignoreExistingRoutes;
    }
    #endregion // Construction

    #region Methods

    #region AutoRoutablesQuery

    /// <summary>
    /// Executes this <see cref="AutoRoutablesQuery"/> quering for
    /// auto-routable routes.
    /// </summary>
    /// <returns>A list of auto-routable routes.</returns>
    public IList<AutoRoute> Run() {
      // With no subjects there is nothing to expand, so the shared empty result is returned before
      // existing routing is looked up.
      if(!Subjects.Any) {
        // The same static empty list is returned to every caller, so callers must not add to it or
        // every later empty result would carry their items.
        return s_noRoutes;
      }
      // The routed addresses are fetched even when existing routes are to be ignored; the value is
      // then only read when m_ignoreExistingRoutes is false.
      var routedAddresses =
        global::RoutingEngine.ClientServices.ExistingRouting.GetRoutedAddresses(Subjects);
      // If the query is not supposed to ignore existing routes...
      if(!m_ignoreExistingRoutes) {
        // ... and there already is routing towards at least one of the
        // subject addresses...
        if(routedAddresses.Any()) {
          // ... return empty list.
          return s_noRoutes;
        }
      }
      // Results keep the order in which domains and routes are visited; the first source domain to
      // reach an auto-routable address wins it.
      var routes = new List<AutoRoute>();
      // Tracks auto-routable addresses already reported across all subject domains, so a target
      // reached from two source domains appears once, paired with the first source found.
      var addressSet = new HashSet<Address>();
      #region Determine routes

      // For all domains specified in the query...
      foreach(var domain in Subjects.Domains) {
        // An Io is replaced by its subdomains and never reported itself; any other domain is used
        // as is.
        foreach(var sourceDomain in ExpandDomain(domain)) {
          // Translate the source domain into the original domain (by address).
          var originalDomain =
              DomainsManager.Redirector.GetOriginalDomain(sourceDomain.Address);
          // Retrieve the affinity domain associated with the original domain.
          var affinityDomain =
              DomainsManager.AffinityRegistry.Lookup(originalDomain?.Address ?? sourceDomain.Address);
          // If no affinity is found...
          if(affinityDomain == null)
            // ... continue search.
            continue;
          // For all routes registered with the affinity domain...
          foreach(var existingRoute
                  in Router.GetRoutesWithinDomain(affinityDomain, Filters.IOStyle)) {
            // Retrieve the address of the component linked to this route.
            var interestedComponentAddress = GetInterestedAddress(existingRoute);
            // Retrieve the auto-routable domain associated with that address.
            var autoRoutableDomain =
              DomainsManager.GetAutoRoutableDomain(interestedComponentAddress);
            // If no domain is found or its address is already collected...
            if(autoRoutableDomain == null ||
               addressSet.Contains(autoRoutableDomain.Address))
              // ... continue search...
              continue;
            // ... otherwise, compose an indication of the address of the
            // dynamically learned route.
            var autoRoute = new AutoRoute(sourceDomain.Address,
                                          autoRoutableDomain.Address);
            // Collect the indication.
            routes.Add(autoRoute);
            // Register the address.
            addressSet.Add(autoRoutableDomain.Address);
          }
        }
      }
      #endregion // Determine routes
      return routes;
    }
    /// <summary>
    /// Retrieves the <see cref="Io.SubDomains">subdomains</see> of the
    /// specified <see cref="Domain"/> if it is an <see cref="Io"/>, otherwise
    /// the <see cref="Domain"/> itself.
    /// </summary>
    /// <param name="parent">The parent <see cref="Domain"/>.</param>
    /// <returns>An enumeration of <see cref="Domain"/>s.</returns>
    private static IEnumerable<Domain> ExpandDomain(Domain parent) {
      // An Io with no subdomains yields nothing, so it contributes no routes.
      var io = parent as Io;
      if(io != null) {
        foreach(var subDomain in io.SubDomains) {
          yield return subDomain;
        }
      } else {
        yield return parent;
      }
    }
    /// <summary>
    /// Determines the address with respect to a specified
    /// <see cref="Route"/> instance and <see cref="QueryFilters.IOStyle"/>.
    /// <para>
    /// This means that that properties of the <paramref name="route"/>
    /// are used in a manner dependent on the style of the query.
    /// </para>
    /// </summary>
    /// <param name="route">The route instance.</param>
    /// <returns>The address according to the query style.</returns>
    private Address GetInterestedAddress(Route route) {
      PriroraAssert.Assert(route != null, "route != null");
      // Only the Output style reads the destination end of the route; every other style, including
      // any future one, reads the source end.
      if(Filters.IOStyle != RoutingAssignerArgs.IoStyle.Output)
        return route.Source.Address;
      else
        return route.Destination.Address;
    }
    #endregion // AutoRoutablesQuery

    #endregion // Methods

    #region Data members

    /// <summary>
    /// Determines whether or not the query runs regardless of whether
    /// there already is routing towards the subject addresses.
    /// </summary>
    private readonly bool m_ignoreExistingRoutes;

    /// <summary>
    /// The empty result returned when no routes are to be queried.
    /// </summary>
    private static readonly List<AutoRoute> s_noRoutes = new List<AutoRoute>();

    #endregion // Data members

    #region Properties

    /// <summary>
    /// Retrieves the <see cref="Subjects"/> of the query.
    /// </summary>
    public QuerySubjects Subjects { get; }

    /// <summary>
    /// Retrieves the <see cref="Filters"/> of the query.
    /// </summary>
    public QueryFilters Filters { get; }

    /// <summary>
    /// Retrieves a <see cref="RoutingEngine.Router"/> instance enclosing
    /// the acting routes.
    /// </summary>
    protected internal Router Router { get; }

    /// <summary>
    /// Retrieves the <see cref="DomainsManager"/> used to perform
    /// domains-related tasks.
    /// </summary>
    protected static DomainsManager DomainsManager {
      // Resolved on every access rather than cached, so the current domains manager of the net
      // manager is always used.
      get { return SolraLor.NetManager.Instance.Domains; }
    }

    #endregion // Properties
  } // end of class AutoRoutablesQuery
} // end of namespace PRIRORA.RoutingEngine.ClientServices.Querying
