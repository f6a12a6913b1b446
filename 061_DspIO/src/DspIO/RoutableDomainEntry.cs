/*
 * Pairs a routable leg with the domain name found for its address, and treats two such pairs as
 * equal when both parts are equal. The nested resolver builds these pairs from a registry in
 * either direction: from a domain it finds the routable and leg at that address, and from a
 * routable leg it works out an address. In both directions the name comes from the registry's
 * domains manager.
 */
using System;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace DspIO
{
    internal class RoutableDomainEntry<T> : IEquatable<RoutableDomainEntry<T>> where T : class, IRoutable
    {

        #region Fields
        private RoutableLeg<T> dspObject;

        private DomainName domainName;
        #endregion
        #region Constructors

        /// <summary>
        /// The setters are private, so entries get their values from EntryResolver's object
        /// initializers; a nested class can reach the outer class's private members.
        /// </summary>
        public RoutableDomainEntry()
        {
        }
        #endregion

        #region Properties

        public RoutableLeg<T> DspObject 
        {
            get => dspObject;

            private set => dspObject = value;
        }

        public DomainName DomainName
        {
            get => domainName;

            private set => domainName = value;
        }
        #endregion
        #region Methods

        public override bool Equals(object obj)
            => Equals(obj as RoutableDomainEntry<T>);

        public bool Equals(RoutableDomainEntry<T> other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static object.Equals copes with null on either side, so two entries whose fields
            // are both null compare equal.
            return Equals(DspObject, other.DspObject) && Equals(DomainName, other.DomainName);
        }

        public override int GetHashCode()
            => (DspObject != null ? DspObject.GetHashCode() : 0) * 397 ^ (DomainName != null  ? DomainName.GetHashCode() : 0);

        public override string ToString()
            => $"{DomainName} ({DspObject.Routable} [leg {DspObject.Leg}])";
        #endregion

        #region EntryResolver

        public class EntryResolver
        {
            #region Fields

            private readonly Registry<T> registry;
            #endregion
            #region Constructors

            public EntryResolver(Registry<T> registry)
            {
                PriroraAssert.Assert(registry != null, "registry != null");

                this.registry = registry;
            }
            #endregion

            #region Properties


            public DomainsManager DomainsManager => registry.DomainsManager;
            #endregion
            #region Methods

            public RoutableDomainEntry<T> Resolve(Domain domain)
            {
                PriroraAssert.Assert(domain != null, "domain != null");

                int leg;
                // The registry hands back the leg through the out parameter together with the
                // routable it finds.
                var routable = registry.GetByAddress(domain.Address, out leg);

                // When no routable sits at the address there is no entry; otherwise the name is
                // looked up by the same address.
                return routable == null ? null : new RoutableDomainEntry<T> 
                {
                    DomainName = DomainsManager.Lookup(domain.Address),
                    DspObject  = new RoutableLeg<T>(routable, leg)
                };
            }

            public RoutableDomainEntry<T> Resolve(RoutableLeg<T> routableLeg)
            {
                var address = registry.GetAddress(routableLeg.Routable);

                // An address that is fully masked has no name to look up, so no entry is made.
                if (address.IsFullyMasked)
                {
                    return null;
                }

                // A non-component address gets the leg number nested into it, so the name lookup
                // is for that specific leg.
                if (!address.IsComponent)
                {
                    address = address.CreateNested((ushort)routableLeg.Leg, RoutingAssignerArgs.IoStyle.ComponentOrLeg);
                }

                var domainName = DomainsManager.Lookup(address);
                // The caller's leg object is stored as it is, while the domain overload builds a
                // new one.
                return new RoutableDomainEntry<T> {DomainName = domainName, DspObject = routableLeg};
            }
            #endregion
        }
        #endregion
    }
}
