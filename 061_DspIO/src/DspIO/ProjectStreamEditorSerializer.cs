/*
 * Pairs a routable object and one of its legs with the domain name found for its address, and
 * treats two instances as equal when both parts are equal. The nested builder holds a registry and
 * creates these pairs in one of two ways. From a domain, it asks the registry which object and leg
 * sit at the domain's address. From an existing leg, it asks the registry for the object's address
 * and adds the leg to it before looking up the name. Both ways return null when the registry can
 * give no usable object or address.
 */
#region using

using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

#endregion

namespace DspIO
{
    internal class ProjectStreamEditorSerializer<T> : IEquatable<ProjectStreamEditorSerializer<T>>
        where T : class, IRoutable
    {
        public ProjectStreamEditorSerializer()
        {
        }

        public RoutableLeg<T> DspObject { get; private set; }

        /// <summary>
        ///     Name of a domain.
        /// </summary>
        public DomainName DomainName { get; private set; }

        #region IEquatable

        public bool Equals(ProjectStreamEditorSerializer<T> other)
        {
            if (other == null)
                return false;

            // Two null fields count as equal here.
            return ReferenceEquals(this, other) ||
                   Equals(DspObject, other.DspObject) &&
                   Equals(DomainName, other.DomainName);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ProjectStreamEditorSerializer<T>);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null field adds 0 to the hash, and multiplying by 397 before the XOR keeps the
                // pairs (a, b) and (b, a) from always hashing alike. unchecked lets the product
                // wrap instead of throwing.
                return ((DspObject != null ? DspObject.GetHashCode() : 0) * 397) ^
                       ((DomainName!= null ? DomainName.GetHashCode() : 0));
            }
        }

        #endregion

        public override string ToString()
        {
            // DspObject must be set before calling this, since its Routable and Leg are read
            // directly.
            return string.Format("{0} ({1} [leg {2}])", DomainName, DspObject.Routable,
                DspObject.Leg);
        }

        public class AssistantLoaderEditorSerializer
        {
            private readonly Registry<T> parentUri;

            public AssistantLoaderEditorSerializer(Registry<T> parentUri)
            {
                PriroraAssert.Assert(parentUri != null, "registry != null");
                this.parentUri = parentUri;
            }

            public DomainsManager ReplaceBuilder => parentUri.DomainsManager;

            public ProjectStreamEditorSerializer<T> PublishSelection(Domain parentUri)
            {
                PriroraAssert.Assert(parentUri != null, "domain != null");

                // find the host object
                int leg;
                // Besides returning the host object, the lookup sets leg to that object's leg
                // number for this address. A null result means nothing is registered there.
                var circuit = this.parentUri.GetByAddress(parentUri.Address, out leg);
                if (circuit == null)
                    return null;

                return new ProjectStreamEditorSerializer<T>
                {
                    DomainName = ReplaceBuilder.Lookup(parentUri.Address),
                    DspObject = new RoutableLeg<T>(circuit, leg)
                };
            }

            public ProjectStreamEditorSerializer<T> PublishSelection(RoutableLeg<T> parentUri)
            {
                var address = this.parentUri.GetAddress(parentUri.Routable);
                // A fully masked address has no domain to look up.
                if (address.IsFullyMasked)
                    return null;

                // complete the partial address from above
                if (!address.IsComponent)
                    address = address.CreateNested((ushort) parentUri.Leg, default(RoutingAssignerArgs.IoStyle));

                // When the address is not a component, it has already been nested with the leg, so
                // the lookup finds the domain of that leg.
                var domain = ReplaceBuilder.Lookup(address);
                return new ProjectStreamEditorSerializer<T>
                {
                    DomainName = domain,
                    DspObject = parentUri
                };
            }
        }
    }
}
