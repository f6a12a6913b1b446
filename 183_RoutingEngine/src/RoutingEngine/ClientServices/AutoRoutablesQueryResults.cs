using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Cache of AutoRoute query results.
    /// </summary>
    internal sealed class AutoRoutablesQueryResults : IEnumerable<AutoRoute>
    {
        #region Fields

        /// <summary>
        /// Shared by all instances and incremented under nextIdLock; each new cache takes the next
        /// Id, so 0, 1, 2 and so on.
        /// </summary>
        private static ulong nextId;
        private static readonly object nextIdLock = new object();
        private readonly ulong id;

        private readonly AutoRoutablesQuery query;
        private AutoRoute[] results;

        #endregion //Fields

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="query">The query for which this instance should cache results.</param>
        public AutoRoutablesQueryResults(AutoRoutablesQuery query)
        {
            PriroraAssert.Assert(query != null, "query != null");
            // A fresh Id per cache lets clients tell results of a replaced cache from current
            // ones.
            lock (nextIdLock)
                id = nextId++;
            this.query = query;
        }

        #endregion //Constructors

        #region cache handling

        /// <summary>
        /// Updates the cache.
        /// </summary>
        public void Update()
        {
            // Replaces the cached array as a whole; enumerating before the first Update fails
            // because results is still null.
            results = Query.Run().ToArray();
        }

        ///<summary>
        /// The id for this cache, used for comparison to determine if
        /// this cache represents the query results for a given subject.
        ///</summary>
        public ulong Id => id;

        #endregion //cache handling

        #region Properties

        /// <summary>
        /// Returns the query for these results.
        /// </summary>
        private AutoRoutablesQuery Query => query;

        #endregion //Properties

        #region IEnumerable<AutoRoute> Members

        /// <summary>
        /// Gets an enumerator object.
        /// </summary>
        /// <returns>An enumerator object.</returns>
        public IEnumerator<AutoRoute> GetEnumerator()
        {
            // Walks the array that is current when enumeration starts; a later Update does not
            // change an enumeration already in progress.
            foreach (var ar in results)
                yield return ar;
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
	}
}
