using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine.ClientServices.Subjects
{
    /// <summary>
    ///     A collection of subjects and the corresponding domains
    ///     where the actual servers for the subjects are located.
    /// </summary>
    /// <remarks>
    ///     A domain may serve multiple subjects.
    /// </remarks>
    public sealed class SubjectDomainMap : IEnumerable<Subject>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="SubjectDomainMap"/> class.
        /// </summary>
        /// <param name="domainsBySubject">
        ///     A collection of pairs of subjects and their handling domains.
        /// </param>
        public SubjectDomainMap(IEnumerable<KeyValuePair<Subject, Domain>> domainsBySubject)
        {
            // ToDictionary throws ArgumentException on a duplicate subject and on a null key, so
            // each subject maps to exactly one domain here.
            Dictionary<Subject, Domain> dictionary = domainsBySubject.ToDictionary(
                pair => pair.Key, 
                pair => pair.Value);

            // RoutingSubject.None is rejected after the copy, so the check sees the deduplicated
            // keys and the instance is never built with it.
            if (dictionary.Keys.Any(subject => subject.Equals(
                RoutingSubject.None)))
            {
                throw new ArgumentException(
                    "Invalid subject", 
                    "domainsBySubject");
            }

            // The dictionary is built from a private copy, so later changes to the caller's
            // sequence do not reach this collection.
            domains = dictionary;
        }

        private readonly Dictionary<Subject, Domain> domains;

        /// <summary>
        /// Shared empty instance, returned for an empty subject collection; being empty and
        /// immutable it can be reused by all callers.
        /// </summary>
        public static readonly SubjectDomainMap Empty = new SubjectDomainMap(Enumerable.Empty<KeyValuePair<Subject, Domain>>());

        /// <summary>
        ///     Retrieves the domains referenced inside this collection.
        /// </summary>
        /// <value>
        ///     The domains referenced inside this collection.
        /// </value>
        public Domain[] Domains
        {
            get
            {
                // A new array is returned on each call, but the Domain objects in it are the
                // stored references.
                return domains.Values.ToArray();
            }
        }

        /// <summary>
        ///     Retrieves the subjects referenced inside this collection.
        /// </summary>
        /// <value>
        ///     The subject referenced inside this collection.
        /// </value>
        public Subject[] Subjects
        {
            get
            {
                // Subjects are deep-cloned here, so callers cannot mutate the keys and break
                // dictionary lookups; the enumerator below does not clone.
                return domains.Keys.Select(subject => (Subject) subject.DeepClone()).ToArray();
            }
        }

        /// <summary>
        ///     The subjects and their domains as lists, position by position, for the query session.
        /// </summary>
        public List<Subject> SubjectsList
        {
            get { return domains.Keys.ToList(); }
        }

        public List<Domain> DomainsList
        {
            get { return domains.Values.ToList(); }
        }

        /// <summary>
        ///     Retrieves the domain associated with the specified subject.
        /// </summary>
        /// <param name="subject">
        ///     A subject whose domain to find.
        /// </param>
        /// <returns>
        ///     The domain associated with the specified subject or <see langword="null"/>
        ///     if this collection contains no pair with the specified subject.
        /// </returns>
        public Domain GetDomain(Subject subject)
        {
            Domain domain;
            // Returns null rather than throwing when the subject is absent.
            return domains.TryGetValue(subject, out domain) ? domain : null;
        }

        #region IEnumerable<Subject> Members

        /// <summary>
        ///     Returns an enumerator that iterates through all subjects referenced inside this collection.
        /// </summary>
        /// <returns>
        ///     An enumerator that iterates through all subject referenced inside this collection.
        /// </returns>
        /// <remarks>
        ///     The returned enumerator returns references to the subjects
        ///     within this collection, not clones.
        /// </remarks>
        public IEnumerator<Subject> GetEnumerator()
        {
            // Key order follows the dictionary and is not guaranteed to match the order of the
            // input pairs.
            return domains.Keys.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        ///     Returns an enumerator that iterates through all subjects referenced inside this collection.
        /// </summary>
        /// <returns>
        ///     An enumerator that iterates through all subject referenced inside this collection.
        /// </returns>
        /// <remarks>
        ///     The returned enumerator returns references to the subjects
        ///     within this collection, not clones.
        /// </remarks>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
