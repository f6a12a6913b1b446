/*
 * Holds a fixed map from routing subjects to domains, copied from the caller's pairs at
 * construction and never changed afterwards. The constructor rejects an empty map or a None key.
 * The two properties and the enumerator all read from this one dictionary.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;

    //
    //Summary:
    //    Represents the current routing state of the
    //    system, maps routing subjects to the domains over
    //    which they are currently directed
    internal sealed class ServerProviderPaneSite : IEnumerable<KeyValuePair<RoutingSubject, Domain>>
    {
        private readonly Dictionary<RoutingSubject, Domain> domainsByRoutingSubject;

        //
        //Summary:
        //    Initializes an instance of RoutingState
        //
        //Parameters:
        //  domainsByRoutingSubject:
        //    The initial mappings providing this RoutingState
        public ServerProviderPaneSite(IEnumerable<KeyValuePair<RoutingSubject, Domain>> domainsByRoutingSubject)
        {
            // ToDictionary makes a separate copy, so later changes to the caller's collection do
            // not reach this state; a repeated key makes it throw ArgumentException.
            this.domainsByRoutingSubject = domainsByRoutingSubject.ToDictionary(pair => pair.Key, pair => pair.Value);

            if (this.domainsByRoutingSubject.Count == 0)
            {
                throw new ArgumentException("At least one element required", "domainsByRoutingSubject");
            }

            if (this.domainsByRoutingSubject.Keys.Any(subject => subject.Equals(RoutingSubject.None)))
            {
                throw new ArgumentException("Invalid subject", "domainsByRoutingSubject");
            }
        }

        public RoutingSubject[] DisconnectServer
        {
            // Each key is passed through DeepClone and cast back to RoutingSubject, whereas
            // GetEnumerator yields the stored key objects themselves.
            get { return domainsByRoutingSubject.Keys.Select(subject => (RoutingSubject)subject.DeepClone()).ToArray(); }
        }

        public Address[] AttachContext
        {
            // Because the dictionary is never modified, Values enumerates in the same order as
            // Keys, so index i here matches index i of DisconnectServer.
            get { return domainsByRoutingSubject.Values.Select(domain => domain.Address).ToArray(); }
        }

        public IEnumerator<KeyValuePair<RoutingSubject, Domain>> GetEnumerator()
        {
            foreach (var pair in domainsByRoutingSubject)
            {
                yield return pair;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
