/*
 * Wraps a DSP routable leg together with the I/O Net domain name it sits under, and lets the query
 * commands list those pairs for a domain. NamedRoutable<T>.Factory builds a pair in one of two
 * ways. From a domain, it asks a registry which routable and leg answer at the domain's address.
 * From a known routable leg, it asks the registry for the leg's address and names it through the
 * DomainsManager. DspIoQueryCommand holds one factory for sources and one for destinations over
 * the same DspIoRegistry, and turns the component domains nested under an address into distinct
 * named routables.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;

using PRIRORA.UtilsLib;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Test")]

namespace DspIO
{
    /// <summary>
    /// Value-equal pair of a routable leg and a domain name; the Distinct calls in the query
    /// methods rely on the Equals and GetHashCode below.
    /// </summary>
    internal class NamedRoutable<T> : IEquatable<NamedRoutable<T>>
        where T : class, IRoutable
    {
        public RoutableLeg<T> DspObject { get; private set; }
        public DomainName DomainName { get; private set; }

        public class Factory
        {
            private readonly Registry<T> registry;

            public Factory(Registry<T> registry)
            {
                PriroraAssert.Assert(registry != null, "registry != null");

                this.registry = registry;
            }

            public DomainsManager DomainsManager
            {
                get { return registry.DomainsManager; }
            }

            /// <summary>
            /// Returns null when the registry finds no routable at the domain's address, and
            /// callers drop those with WhereNotNull. The leg is the out value the registry reports
            /// for that address, not something read from the domain.
            /// </summary>
            public NamedRoutable<T> Create(Domain domain)
            {
                PriroraAssert.Assert(domain != null, "domain != null");

                int leg;
                T dspObject = registry.GetByAddress(domain.Address, out leg);
                if (dspObject == null)
                {
                    return null;
                }

                var item = new NamedRoutable<T>
                {
                    DomainName = DomainsManager.Lookup(domain.Address),
                    DspObject = new RoutableLeg<T>(dspObject, leg)
                };
                return item;
            }

            /// <summary>
            /// Works the other way, from a routable leg. A fully masked address from the registry
            /// gives null. An address that is not yet a component is narrowed to the leg, so for
            /// leg 2 it is nested component 2 whose name is looked up.
            /// </summary>
            public NamedRoutable<T> Create(RoutableLeg<T> routableLeg)
            {
                Address address = registry.GetAddress(routableLeg.Routable);
                if (address.IsFullyMasked)
                {
                    return null;
                }

                if (!address.IsComponent)
                {
                    address = address.CreateNested((UInt16)routableLeg.Leg, RoutingAssignerArgs.IoStyle.EITHER);
                }
                DomainName domainName = DomainsManager.Lookup(address);

                var item = new NamedRoutable<T>
                {
                    DomainName = domainName,
                    DspObject = routableLeg
                };
                return item;
            }
        }

        #region Equality members

        public bool Equals(NamedRoutable<T> other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Both parts must match; a null part compares through object.Equals, so two nulls
            // count as equal.
            return Equals(DspObject, other.DspObject) && Equals(DomainName, other.DomainName);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NamedRoutable<T>);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by the prime 397 before the XOR stops two equal part hashes from
                // cancelling to 0. Null parts hash as 0.
                return ((DspObject != null ? DspObject.GetHashCode() : 0) * 397) ^
                       (DomainName != null ? DomainName.GetHashCode() : 0);
            }
        }

        #endregion

        public override string ToString()
        {
            // Prints as "name (routable [leg n])"; DspObject must be set, which both factory
            // methods ensure.
            return String.Format("{0} ({1} [leg {2}])", DomainName, DspObject.Routable, DspObject.Leg);
        }
    }

    /// <summary>
    /// Base for commands installed in CmdInterp handler that query DSP routables associated with
    /// I/O Net domains.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal abstract class DspIoQueryCommand
    {
        public const string
            DomainNameArgument = "domainName",
            SourcesArgument = "sources",
            DestsArgument = "dests";

        private readonly DspIoRegistry dspIoRegistry;
        private readonly NamedRoutable<IDspSource>.Factory sourceFactory;
        private readonly NamedRoutable<IDspDest>.Factory destFactory;

        protected DspIoQueryCommand(DspIoRegistry dspIoRegistry)
        {
            // The field is assigned before the factories are built because they read the
            // registries through the DspIoRegistry property, which returns this field.
            this.dspIoRegistry = dspIoRegistry;
            this.sourceFactory = new NamedRoutable<IDspSource>.Factory(DspIoRegistry.Sources);
            this.destFactory = new NamedRoutable<IDspDest>.Factory(DspIoRegistry.Dests);
        }

        public DspIoRegistry DspIoRegistry
        {
            get { return dspIoRegistry; }
        }

        public DomainsManager DomainsManager
        {
            get { return DspIoRegistry.DomainsManager; }
        }

        public NamedRoutable<IDspSource>.Factory NamedSourceFactory
        {
            get { return sourceFactory; }
        }

        public NamedRoutable<IDspDest>.Factory NamedDestFactory
        {
            get { return destFactory; }
        }

        /// <summary>
        /// Takes every input-side domain nested under the address and keeps only component
        /// addresses. It maps each one to its source leg, drops domains with no registered source
        /// and removes duplicate pairs. The filtering and factory calls run lazily, each time the
        /// result is enumerated.
        /// </summary>
        public IEnumerable<NamedRoutable<IDspSource>> GetSources(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");

            return DomainsManager
                .GetNestedDomains(address, RoutingAssignerArgs.IoStyle.INPUT_ONLY)
                .Where(domain => domain.Address.IsComponent)
                .Select(NamedSourceFactory.Create)
                .WhereNotNull()
                .Distinct();
        }

        /// <summary>
        /// Same pipeline as GetSources, but over output-side domains and the destination registry.
        /// </summary>
        public IEnumerable<NamedRoutable<IDspDest>> GetDests(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");

            return DomainsManager
                .GetNestedDomains(address, RoutingAssignerArgs.IoStyle.OUTPUT_ONLY)
                .Where(domain => domain.Address.IsComponent)
                .Select(NamedDestFactory.Create)
                .WhereNotNull()
                .Distinct();
        }
    }
}
