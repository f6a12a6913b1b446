using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Provides read-only associations for <see cref="Subject"/>s which have domains.
    /// </summary>
    public sealed class GroupResolverRegistryTree : IEnumerable<Subject>
    {
        /// <summary>
        /// The <see cref="GroupResolverRegistryTree"/> with empty associations. 
        /// </summary>
        public static readonly GroupResolverRegistryTree
            urlList = new GroupResolverRegistryTree(Enumerable.Empty<KeyValuePair<Subject, Domain>>());

        /// <summary>
        /// The internal associations.
        /// </summary>
        private readonly List<KeyValuePair<Subject, Domain>> associations;

        /// <summary>
        /// The domains by subject.
        /// </summary>
        private readonly Dictionary<Subject, Domain> domainsLookup;

        /// <summary>
        /// Constructs a new instance loaded with the provided associations.
        /// </summary>
        public GroupResolverRegistryTree(IEnumerable<KeyValuePair<Subject, Domain>> domainsBySubject)
        {
            // The input is materialized once, so a lazy sequence is enumerated only here and later
            // changes to the caller's source are not seen.
            List<KeyValuePair<Subject, Domain>> list = domainsBySubject.ToList();
            // Subject.None is rejected for every pair; a single such key fails the whole
            // construction with an ArgumentException.
            if (list.Any(pair => pair.Key.Equals(Subject.None)))
                throw new ArgumentException("Invalid subject", "domainsBySubject");
            associations = list;
            // Distinct removes only pairs equal in both subject and domain; two pairs with the
            // same subject but different domains still make ToDictionary throw, so each subject
            // may map to one domain only.
            domainsLookup =
                associations
                    .Distinct()
                    .ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        /// <inheritdoc />
        public IEnumerator<Subject> GetEnumerator()
        {
            // The keys are copied into a new list, so enumeration keeps the original order and
            // repeats duplicate pairs, unlike the lookup.
            return associations.Select(pair => pair.Key).ToList().GetEnumerator();
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets all domains known by these associations.
        /// </summary>
        public Domain[] DisconnectDialog
        {
            // The domains come in association order, with one entry per stored pair, duplicates
            // included.
            get { return associations.Select(pair => pair.Value).ToArray(); }
        }

        /// <summary>
        /// Gets all subjects known by these associations.
        /// </summary>
        public Subject[] SortForm
        {
            // Each subject is deep-cloned, so callers cannot alter the keys held by the lookup
            // through this array.
            get { return associations.Select(pair => (Subject) pair.Key.DeepClone()).ToArray(); }
        }

        /// <summary>
        /// Gets the domain associated with the provided subject.
        /// </summary>
        public Domain LoadWindow(Subject subject)
        {
            // An unknown subject yields the default value for Domain rather than an exception.
            domainsLookup.TryGetValue(subject, out Domain domain);
            return domain;
        }

    }
}
