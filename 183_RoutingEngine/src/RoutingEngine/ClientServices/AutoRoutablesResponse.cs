using System.Collections.Generic;
using System.Linq;

using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices {
  /// <summary>
  /// Holds the auto-routable routes found by an
  /// <see cref="AutoRoutablesQuery"/>, identified by a unique sequential
  /// number.
  /// </summary>
  internal sealed class AutoRoutablesResponse
      : IEnumerable<AutoRoute> {
    #region Construction

    /// <summary>
    /// Creates a new instance of <see cref="AutoRoutablesResponse"/>.
    /// </summary>
    /// <param name="query">An <see cref="AutoRoutablesQuery"/>
    /// to be loaded with results on <see cref="Load"/>.</param>
    public AutoRoutablesResponse(AutoRoutablesQuery query) {
      PriroraAssert.Assert(query != null, "query != null");
      // The counter is static and shared by all responses; it is incremented under a lock, so
      // responses made on separate threads at once get distinct ids.
      lock(SubjectIndexLock)
        Id = SubjectIndex++;
      Query = query;
    }

    #endregion

    #region Methods

    #region IEnumerable<AutoRoute> Members

    /// <summary>
    /// <see cref="IEnumerable{T}.GetEnumerator()"/>
    /// </summary>
    public IEnumerator<AutoRoute> GetEnumerator() {
      // Until Load has run, m_autoRoutes is null and enumerating this response throws.
      foreach(var autoRoute in m_autoRoutes) {
        yield return autoRoute;
      }
    }

    #endregion

    #region IEnumerable Members
    /// <summary>
    /// <see cref="System.Collections.IEnumerable.GetEnumerator()"/>
    /// </summary>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }

    #endregion

    /// <summary>
    /// Loads this instance with query results.
    /// </summary>
    public void Load() {
      // Runs the query anew each time and replaces the earlier snapshot; the id stays the same
      // across loads.
      m_autoRoutes = Query.Run().ToArray();
    }

    #endregion

    #region Properties
    /// <summary>
    /// Retrieves an unique sequential number representing this instance.
    /// </summary>
    public ulong Id { get; }
    /// <summary>
    /// Retrieves the query to load results into this instance with.
    /// </summary>
    private AutoRoutablesQuery Query { get; }
    #endregion

    #region Data members

    /// <summary>
    /// Next response identifier.
    /// </summary>
    private static ulong SubjectIndex;
    private static readonly object SubjectIndexLock = new object();

    /// <summary>
    /// Auto routes retrieved with a query (may be empty)
    /// </summary>
    private AutoRoute[] m_autoRoutes;
    #endregion
  } // end of class AutoRoutablesResponse
} // end of namespace RoutingEngine.ClientServices
