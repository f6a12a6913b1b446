/*
 * Pairs a routable leg with its domain name, compares such pairs by value, and has a nested
 * factory that builds them through a registry. One factory overload starts from a domain's address
 * and finds the routable and leg; the other starts from a leg and finds the address. Both resolve
 * the name through the registry's domains manager, and both return null when no match or no usable
 * address exists.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;

namespace DspIO
{
    internal class XmlFileEventArgs<T> : IEquatable<XmlFileEventArgs<T>> where T:class,IRoutable
    {
        private RoutableLeg<T> dspObject;
        private DomainName domainName;

        public XmlFileEventArgs()
        {
        }

        public RoutableLeg<T> DspObject
        {
            get { return this.dspObject; }
            private set { this.dspObject = value; }
        }

        public DomainName DomainName
        {
            get { return this.domainName; }
            private set { this.domainName = value; }
        }

        /// <summary>
        /// The `as` cast turns an object of any other type into null, which the typed overload
        /// reports as not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as XmlFileEventArgs<T>);
        }

        public bool Equals(XmlFileEventArgs<T> other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static object.Equals accepts null on either side, so two instances whose fields
            // are both null compare equal.
            return Equals(this.DspObject, other.DspObject) && Equals(this.DomainName, other.DomainName);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each null field adds 0 to the hash, and unchecked lets the multiply by 397 wrap
                // instead of throwing. Equal instances therefore get equal hashes.
                return ((this.DspObject != null ? this.DspObject.GetHashCode() : 0) * 397) ^ (this.DomainName != null ? this.DomainName.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1} [leg {2}])", DomainName, DspObject.Routable, DspObject.Leg);
        }

        public class PluginEventArgs
        {
            private readonly Registry<T> registry;

            public PluginEventArgs(Registry<T> activeManager)
            {
                this.registry = activeManager;
            }

            public DomainsManager DisconnectNetwork { get { return registry.DomainsManager; } }

            public XmlFileEventArgs<T> ReplaceControl(Domain control)
            {
                int leg;
                // The lookup returns the routable and writes its leg number into `leg`. A null
                // routable yields a null result instead of a new instance.
                var dspObj = registry.GetByAddress(control.Address, out leg);

                return dspObj == null
                    ? null
                    : new XmlFileEventArgs<T>
                    {
                        DomainName = DisconnectNetwork.Lookup(control.Address),
                        DspObject = new RoutableLeg<T>(dspObj, leg),
                    };

            }

            public XmlFileEventArgs<T> ReplaceControl(RoutableLeg<T> control)
            {
                var nAddress = registry.GetAddress(control.Routable);
                // When the routable's address is fully masked, no instance is built.
                if (nAddress.IsFullyMasked)
                {
                    return null;
                }
                if (!nAddress.IsComponent)
                {

                    // An address that is not already a component is nested with the leg number,
                    // using the default IoStyle, so the name lookup is done per leg.
                    nAddress = nAddress.CreateNested((ushort)control.Leg, default(RoutingAssignerArgs.IoStyle));
                }

                var name = DisconnectNetwork.Lookup(nAddress);
                
                return new XmlFileEventArgs<T>
                {
                  DomainName  = name,
                DspObject = control,
                };

            }
        }
    }
}
