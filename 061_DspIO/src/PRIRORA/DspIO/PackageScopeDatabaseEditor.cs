/*
 * Pairs a routable DSP leg with its I/O Net domain name and gives the pair value equality, so that
 * query results can be deduplicated with Distinct. The nested converter builds pairs from a
 * Registry<T> in two directions. From a Domain, it finds the routable and leg registered at that
 * address. From a leg, it finds the routable's address, narrows it to a leg-level component
 * address when needed, and looks up the name. Both paths return null when nothing is registered.
 */
using System;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor; using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Collections;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Pairs a DspIO with an DomainName.  For debugging.
    /// </summary>
    internal class PackageScopeDatabaseEditor<T> : IEquatable<PackageScopeDatabaseEditor<T>>
        where T : class, IRoutable
    {
        /// <summary>
        /// The setters are private, so values are set only by the nested converter's object
        /// initializers.
        /// </summary>
        public RoutableLeg<T> DspObject { get; private set; }
        public DomainName DomainName { get; private set; }

        #region Equality & Comparability

        public override bool Equals(object obj)
        {
            return Equals(obj as PackageScopeDatabaseEditor<T>);
        }

        public bool Equals(PackageScopeDatabaseEditor<T> other)
        {
            if (other == null)
            {
                return false;
            }

            // Neither == operator is overloaded here, so this is a reference check that skips the
            // field comparison.
            if (this == other)
            {
                return true;
            }

            // Object.Equals tolerates null fields and otherwise uses the RoutableLeg and
            // DomainName equality.
            return Object.Equals(DspObject, other.DspObject) &&
                   Object.Equals(DomainName, other.DomainName);
        }

        public override int GetHashCode()
        {
            bool hasObject = DspObject != null;
            // The object hash is multiplied by 397 before the XOR so that swapped hash values do
            // not collide, and null parts contribute 0. For example, with an object hash of 1 and
            // a name hash of 5, 397 ^ 5 gives 392.
            var objectHash = (hasObject ? DspObject.GetHashCode() : 0) * 397;
            var nameHash = DomainName != null ? DomainName.GetHashCode() : 0;
            return objectHash ^ nameHash;
        }

        #endregion


        /// <summary>
        /// Produces text in the form name (routable [leg n]).
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} ({1} [leg {2}])",
                                 DomainName,
                                 DspObject.Routable,
                                 DspObject.Leg);
        }

        /// <summary>
        /// Helper construct to simply convert I/O streams to <see cref="PackageScopeDatabaseEditor{T}"/>.
        /// </summary>
        public class StreamConverterDatabaseEditor
        {
            private readonly Registry<T> registry;

            public StreamConverterDatabaseEditor(
                Registry<T> registry)
            {
                PriroraAssert.Assert(registry != null, "registry != null");

                this.registry = registry;
            }

            public DomainsManager ExtractControl { get { return registry.DomainsManager; } }

            /// <summary>
            /// Looks up the routable at the domain's address, and its out value becomes the leg
            /// number. The method returns null when nothing is registered there, which callers
            /// filter out with WhereNotNull.
            /// </summary>
            public PackageScopeDatabaseEditor<T> EnableQueue(Domain domain)
            {
                PriroraAssert.Assert(domain != null, "domain != null");

                int serialNumber;
                T byAddress = registry.GetByAddress(domain.Address, out serialNumber);
                if (byAddress == null)
                {
                    return null;
                }

                return new PackageScopeDatabaseEditor<T>
                           {
                               DomainName = ExtractControl.Lookup(domain.Address),
                               DspObject = new RoutableLeg<T>(byAddress, serialNumber)
                           };
            }

            /// <summary>
            /// Converts the specified input into a DSP I/O name pair.
            /// </summary>
            /// 
            /// <param name="routableLeg">Routable DSP I/O leg.</param>
            /// 
            /// <returns>DSP I/O name pair.</returns>
            /// <returns><see langword="null"/> if <paramref name="routableLeg"/> is not registered at any address.</returns>
            public PackageScopeDatabaseEditor<T> EnableQueue(RoutableLeg<T> routableLeg)
            {
                // A fully masked address means the routable is not registered in this registry.
                Address address = registry.GetAddress(routableLeg.Routable);

                if (address.IsFullyMasked)
                {
                    return null;
                }

                // A non-component address is narrowed by nesting the leg number, which is cast to
                // UInt16, so that the name looked up is the leg's own domain.
                if (!address.IsComponent)
                {
                    address = address.CreateNested((UInt16)routableLeg.Leg, RoutingAssignerArgs.IoStyle.None);
                }

                DomainName domainName = ExtractControl.Lookup(address);
                return new PackageScopeDatabaseEditor<T>
                           {
                               DomainName = domainName,
                               DspObject = routableLeg
                           };
            }
        }
    }
}
