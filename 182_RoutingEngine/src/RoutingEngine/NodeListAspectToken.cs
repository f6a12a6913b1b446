using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Summarizes a routing session's subjects-to-domains mapping.
    /// </summary>
    internal sealed class NodeListAspectToken : IEnumerable<KeyValuePair<RoutingSubject, Domain>>
    {
        /// <summary>
        /// This variable stores the mapping that was passed to the constructor.
        /// </summary>
        private readonly Dictionary<RoutingSubject, Domain> domainsBySubject;
        #region Constructor *********************************************************************
        /// <summary>
        /// This method constructs an instance of this type.
        /// </summary>
        /// <param name="domainsByRoutingSubject">
        /// The domains keyed by routing subject.
        /// </param>
        public NodeListAspectToken(IEnumerable<KeyValuePair<RoutingSubject, Domain>> domainsByRoutingSubject)
        {
            // ToDictionary throws on a duplicate subject key, so the mapping passed in must
            // already hold each subject once; the copy also keeps later changes to the caller's
            // collection from reaching this token.
            domainsBySubject = domainsByRoutingSubject.ToDictionary(pair => pair.Key, pair => pair.Value);
            // An empty mapping is rejected, so every token holds at least one subject and one
            // domain.
            if (domainsBySubject.Count == 0)
                throw new ArgumentException("At least one element required",
                    "domainsByRoutingSubject");
            // The None subject is never a valid key; it is checked after the copy so the source is
            // enumerated only once.
            if (domainsBySubject.Keys.Any(subject => subject.Equals(RoutingSubject.None)))
                throw new ArgumentException("Invalid subject", "domainsByRoutingSubject");
        }
        #endregion
        #region Properties **********************************************************************
        /// <summary>
        /// This property details the session's subjects.
        /// </summary>
        /// <value>
        /// Copies of the session's subjects.
        /// </value>
        public RoutingSubject[] ExitXmlFile
        {
            get
            {
                // Each call returns fresh deep clones, so callers cannot alter the keys of the
                // dictionary and break its lookups.
                return domainsBySubject.Keys.Select(subject => (RoutingSubject)subject.DeepClone()).ToArray();
            }
        }

        /// <summary>
        /// This property details the session's domains.
        /// </summary>
        /// <value>
        /// The addresses of the session's domains.
        /// </value>
        public Address[] SearchComponent
        {
            get
            {
                // Addresses come out in dictionary order, which is not tied to the order of the
                // subjects returned by the other property.
                return domainsBySubject.Values.Select(domain => domain.Address).ToArray();
            }
        }
        #endregion
        #region Implementation of IEnumerable ***************************************************
        /// <summary>
        /// This method returns session's subjects-to-domains mapping enumerator.
        /// </summary>
        /// <returns>
        /// The session's subjects-to-domains mapping enumerator.
        /// </returns>
        public IEnumerator<KeyValuePair<RoutingSubject, Domain>> GetEnumerator()
        {
            // Yielding each pair hides the dictionary itself, so callers cannot cast the
            // enumerator back and change the mapping.
            foreach (var pair in domainsBySubject)
                yield return pair;
        }

        /// <summary>
        /// This method returns details to the enumerator of the session.
        /// </summary>
        /// <returns>
        /// The enumerator of the session.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        #endregion
    }
}
