namespace DspIO
{
    #region Using Directives

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.UtilsLib;
    using System;

    #endregion

    /// <summary>
    /// Encapsulates an assigned routable object leg together with the name of
    /// its I/O Net domain.
    /// </summary>
    /// <typeparam name="T0">Type of the assigned routable objects</typeparam>
    internal class MenuQueueDirectoryManager<T0> : IEquatable<MenuQueueDirectoryManager<T0>>
        where T0 : class, IRoutable
    {
        private RoutableLeg<T0> dspObject;
        private DomainName domainName;

        /// <summary>
        /// Gets the DSP object.
        /// </summary>
        public RoutableLeg<T0> DspObject
        {
            get
            {
                return dspObject;
            }

            private set
            {
                dspObject = value;
            }
        }

        /// <summary>
        /// Gets the name of the domain.
        /// </summary>
        public DomainName DomainName
        {
            get
            {
                return domainName;
            }

            private set
            {
                domainName = value;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as MenuQueueDirectoryManager<T0>);
        }

        /// <summary>
        /// Determines whether the specified
        /// <see cref="MenuQueueDirectoryManager{T0}" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="MenuQueueDirectoryManager{T0}" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="MenuQueueDirectoryManager{T0}" /> is equal to this instance; otherwise,
        /// <c>false</c>.
        /// </returns>
        public bool Equals(MenuQueueDirectoryManager<T0> other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return
                    Equals(DspObject, other.DspObject) &&
                    Equals(DomainName, other.DomainName);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode" /> is suitable for use
        /// in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Null members hash as 0; 397 spreads the first hash so swapped values rarely
                // collide. Unchecked lets the multiply wrap.
                return (((DspObject != null) ? DspObject.GetHashCode() : 0) * 397) ^
                        ((DomainName != null) ? DomainName.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Example output: "Host1 (card [leg 2])". DspObject must not be null here.
            return string.Format("{0} ({1} [leg {2}])", DomainName, DspObject.Routable, DspObject.Leg);
        }

        /// <summary>
        /// Utility class for resolving routable objects and their domain names.
        /// </summary>
        public class ResourceHelperDirectoryManager
        {
            private readonly Registry<T0> registry;

            /// <summary>
            /// Initializes a new instance of the <see cref="ResourceHelperDirectoryManager" /> class.
            /// </summary>
            public ResourceHelperDirectoryManager(Registry<T0> registry)
            {
                // A null registry fails at construction instead of at the first lookup.
                PriroraAssert.Assert(registry != null, "registry != null");
                this.registry = registry;
            }

            /// <summary>
            /// Gets the domains manager.
            /// </summary>
            public DomainsManager ReplaceDomain
            {
                get
                {
                    return registry.DomainsManager;
                }
            }

            /// <summary>
            /// Returns the object registered at the domain's address with the domain's name,
            /// or null when there is none.
            /// </summary>
            public MenuQueueDirectoryManager<T0> ConnectToolbox(Domain domain)
            {
                PriroraAssert.Assert(domain != null, "domain != null");
                int leg;
                // The leg found at the domain's address is kept with the routable so leg-level
                // domains round-trip.
                T0 routable = registry.GetByAddress(domain.Address, out leg);
                if (routable == null)
                {
                    return null;
                }
                // The name is looked up from the same address used to find the routable.
                return new MenuQueueDirectoryManager<T0>
                {
                    DomainName = ReplaceDomain.Lookup(domain.Address),
                    DspObject = new RoutableLeg<T0>(routable, leg)
                };
            }

            /// <summary>
            /// Returns the routable leg with the name of its domain, or null when the
            /// routable has no address.
            /// </summary>
            public MenuQueueDirectoryManager<T0> ConnectToolbox(RoutableLeg<T0> routableLeg)
            {
                Address address = registry.GetAddress(routableLeg.Routable);
                // A fully masked address means the routable has no registration, so it is left
                // out.
                if (address.IsFullyMasked)
                {
                    return null;
                }
                if (!address.IsComponent)
                {
                    // A non-component address names the whole routable; nesting the leg number
                    // turns it into the leg's own domain. The leg is narrowed to ushort.
                    address = address.CreateNested((ushort)routableLeg.Leg, RoutingAssignerArgs.IoStyle.Native);
                }
                DomainName name = ReplaceDomain.Lookup(address);
                return new MenuQueueDirectoryManager<T0>
                {
                    DomainName = name,
                    DspObject = routableLeg
                };
            }
        }
    }
}
