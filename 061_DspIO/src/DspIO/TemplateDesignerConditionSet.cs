/*
 * Pairs a routable leg with the domain name found for its address, and gives the pair value
 * equality. The nested factory resolves through a registry in either direction: from a domain to
 * the routable and leg at its address, or from a routable leg to its address and then to a domain
 * name. Both lookups return null when nothing matches. The setters are private, so the pair's
 * values are assigned by the nested factory.
 */
namespace DspIO {
    using System;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.UtilsLib;
    internal class TemplateDesignerConditionSet<T0> : IEquatable<TemplateDesignerConditionSet<T0>> where T0 : class, IRoutable {
        private RoutableLeg<T0> routableLeg;
        private DomainName domainName;
        public TemplateDesignerConditionSet() {
        }
        public RoutableLeg<T0> DspObject {
            get { return routableLeg; }
            private set { routableLeg = value; }
        }
        public DomainName DomainName {
            get { return domainName; }
            private set { domainName = value; }
        }
        public override bool Equals(object obj) {
            return Equals(obj as TemplateDesignerConditionSet<T0>);
        }
        public bool Equals(TemplateDesignerConditionSet<T0> other) {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals(this, other)) {
                return true;
            }
            // Static object.Equals allows null on either side, so two sets whose members are both
            // null compare equal.
            return Equals((object)DspObject, (object)other.DspObject) && Equals((object)DomainName, (object)other.DomainName);
        }
        public override int GetHashCode() {
            // Null members contribute 0, in line with Equals treating two nulls as equal; the
            // multiplier keeps the two members' hashes from simply cancelling.
            return ((DspObject != null ? DspObject.GetHashCode() : 0) * 397) ^ (DomainName != null ? DomainName.GetHashCode() : 0);
        }
        public override string ToString() {
            return string.Format("{0} ({1} [leg {2}])", DomainName, DspObject.Routable, DspObject.Leg);
        }
        public class AssemblyTypeConditionSet {
            private readonly Registry<T0> registry;
            public AssemblyTypeConditionSet(Registry<T0> registry) {
                PriroraAssert.Assert(registry != null, "registry != null");
                this.registry = registry;
            }
            public DomainsManager PublishAssistant {
                get { return registry.DomainsManager; }
            }
            public TemplateDesignerConditionSet<T0> DeleteStore(Domain domain) {
                PriroraAssert.Assert(domain != null, "domain != null");
                int leg;
                // The leg comes back through the out parameter and is used only when a routable
                // was found.
                var routable = this.registry.GetByAddress(domain.Address, out leg);
                if (routable == null) {
                    return null;
                }
                return new TemplateDesignerConditionSet<T0>{DomainName = PublishAssistant.Lookup(domain.Address), DspObject = new RoutableLeg<T0>(routable, leg)};
            }
            public TemplateDesignerConditionSet<T0> DeleteStore(RoutableLeg<T0> routableLeg) {
                var address = this.registry.GetAddress(routableLeg.Routable);
                // A fully masked address yields no set, as an unknown domain does in the other
                // overload.
                if (address.IsFullyMasked) {
                    return null;
                }
                if (!address.IsComponent) {
                    // A non-component address is narrowed to the leg by nesting the leg number, so
                    // leg 2 gives CreateNested(2); the cast assumes the leg fits in a ushort.
                    address = address.CreateNested((ushort)routableLeg.Leg);
                }
                var d = PublishAssistant.Lookup(address);
                return new TemplateDesignerConditionSet<T0>{DomainName = d, DspObject = routableLeg};
            }
        }
    }
}
