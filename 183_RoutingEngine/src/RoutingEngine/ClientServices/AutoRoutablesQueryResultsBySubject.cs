using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// wraps results from AutoRoutableQuery objects, by subject.
    /// </summary>
    internal sealed class AutoRoutablesQueryResultsBySubject : IEnumerable<KeyValuePair<Subject, AutoRoutablesQueryResults>>
    {
        #region Fields

        private readonly Dictionary<Subject, AutoRoutablesQueryResults> resultsBySubject;

        #endregion //Fields

        #region Constructors

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="results">Caches of AutoRoutableQueryResults, by subject.</param>
        public AutoRoutablesQueryResultsBySubject(Dictionary<Subject, AutoRoutablesQueryResults> results)
        {
            // The dictionary is held, not copied, so later changes made by the caller show through
            // here.
            PriroraAssert.Assert(results != null);
            this.resultsBySubject = results;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the number of subjects this object holds results for.
        /// </summary>
        public int Count => resultsBySubject.Count;

        #endregion

        #region Operations

        /// <summary>
        /// Returns the AutoRoutableQueryResults cache for a specified subject.
        /// </summary>
        /// <param name="subject">Subject for which to return AutoRoutableQueryResults.</param>
        /// <returns>the cache of AutoRoutablesQueryResults for the specified subject, or null if none 
        /// are available.</returns>
        public AutoRoutablesQueryResults GetResults(Subject subject)
        {
            PriroraAssert.Assert(subject != null);
            // Returns null when the subject has no cache.
            return this.resultsBySubject.TryGetValueOrDefault(subject);
        }

        /// <summary>
        /// Return the subset of specified subject and auto route results that
        /// are up-to-date.
        /// </summary>
        /// <param name="subjectsAndResults">Query results for subjects.</param>
        /// <returns>An array of query results that are up-to-date.</returns>
        public SubjectAndAutoRoutes[] GetUpToDateResults(IEnumerable<SubjectAndAutoRoutes> subjectsAndResults)
        {
            PriroraAssert.Assert(subjectsAndResults != null);
            // Every element must be non-null, because Subject is read from each one below.
            PriroraAssert.Assert(subjectsAndResults.ForAll(i => i != null));
            var tmpCollection = new List<SubjectAndAutoRoutes>();
            foreach (var sqr in subjectsAndResults)
            {
                var results = GetResults(sqr.Subject);
                // Up to date means this subject still has a cache and its Id matches the Id
                // recorded with the results; for example, results tagged 4 are dropped once the
                // cache has Id 7.
                if (results != null && results.Id == sqr.ResultsCacheId)
                {
                    tmpCollection.Add(sqr);
                }
            }
            // Copies into an array of exactly the kept count; an empty input or no matches gives
            // an empty array, never null.
            var sessions = new SubjectAndAutoRoutes[tmpCollection.Count];
            for (int i = 0; i < tmpCollection.Count; i++)
            {
                sessions[i] = tmpCollection[i];
            }
            return sessions;
        }

        #endregion //Operations
        #region IEnumerable<KeyValuePair<Subject,AutoRoutablesQueryResults>> Members

        /// <summary>
        /// Gets an enumerator object.
        /// </summary>
        /// <returns>An enumerator object.</returns>
        public IEnumerator<KeyValuePair<Subject, AutoRoutablesQueryResults>> GetEnumerator()
        {
            return resultsBySubject.GetEnumerator();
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
