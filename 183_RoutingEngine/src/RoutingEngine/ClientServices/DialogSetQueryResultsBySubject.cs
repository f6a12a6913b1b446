using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// wraps results from DialogSet queries, by subject.
    /// </summary>
    internal sealed class DialogSetQueryResultsBySubject : IEnumerable<KeyValuePair<Subject, DialogSetSymbolSite>>
    {
        #region Fields

        private readonly Dictionary<Subject, DialogSetSymbolSite> resultsBySubject;

        #endregion //Fields

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="results">Caches of DialogSet query results, by subject.</param>
        public DialogSetQueryResultsBySubject(Dictionary<Subject, DialogSetSymbolSite> results)
        {
            // Held by reference; Results exposes the same dictionary, so callers can change what
            // this wraps.
            PriroraAssert.Assert(results != null);
            this.resultsBySubject = results;
        }

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// Gets the query results.
        /// </summary>
        public Dictionary<Subject, DialogSetSymbolSite> Results => resultsBySubject;

        /// <summary>
        /// Gets the number of subjects this object holds results for.
        /// </summary>
        public int Count => resultsBySubject.Count;

        #endregion

        #region Operations

        /// <summary>
        /// Returns the DialogSet cache for a specified subject.
        /// </summary>
        /// <param name="subject">Subject for which to return DialogSetEntry cache.</param>
        /// <returns>the cache of DialogSetEntry for the specified subject, or null if none 
        /// are available.</returns>
        public DialogSetSymbolSite GetResults(Subject subject)
        {
            PriroraAssert.Assert(subject != null);
            // Returns null when the subject has no DialogSet cache.
            return this.resultsBySubject.TryGetValueOrDefault(subject);
        }

        /// <summary>
        /// Return the subset of subject and query results that
        /// are up-to-date.
        /// </summary>
        /// <param name="subjectsAndResults">Query results for subjects.</param>
        /// <returns>An array of query results that are up-to-date.</returns>
        public SubjectAndQueryResults[] GetUpToDateResults(IEnumerable<SubjectAndQueryResults> subjectsAndResults)
        {
            PriroraAssert.Assert(subjectsAndResults != null);
            // Every element must be non-null, because Subject is read from each one below.
            PriroraAssert.Assert(subjectsAndResults.ForAll(i => i != null));
            var tmpCollection = new List<SubjectAndQueryResults>();
            foreach (var sqr in subjectsAndResults)
            {
                var results = GetResults(sqr.Subject);
                // Kept only when the subject's current cache Id equals the Id the results were
                // made with; a replaced cache gets a new Id, so its older results fail this test.
                if (results != null && results.Id == sqr.ResultsCacheId)
                {
                    tmpCollection.Add(sqr);
                }
            }
            // The result has exactly the kept count and is empty, not null, when nothing matches.
            var sessions = new SubjectAndQueryResults[tmpCollection.Count];
            for (int i = 0; i < tmpCollection.Count; i++)
            {
                sessions[i] = tmpCollection[i];
            }
            return sessions;
        }

        #endregion //Operations

        #region IEnumerable<KeyValuePair<Subject,DialogSetQueryResults>> Members

        /// <summary>
        /// Gets an enumerator object.
        /// </summary>
        /// <returns>An enumerator object.</returns>
        public IEnumerator<KeyValuePair<Subject, DialogSetSymbolSite>> GetEnumerator()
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
