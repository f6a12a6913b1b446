using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace DspIO
{
    /// <summary>
    /// A composite tree of Dsp items that makes it easy to keep them associated together.
    /// </summary>
    /// <typeparam name="T0">Type of Dsp item.</typeparam>
    internal class ActivityEventArgsMethodTree<T0> : IEquatable<ActivityEventArgsMethodTree<T0>>
        where T0 : class, IRoutable
    {
        private RoutableLeg<T0> _item;

        private DomainName _domainName;

        /// <summary>
        /// Gets the Dsp IO item being wrapped.
        /// </summary>
        public RoutableLeg<T0> DspObject
        {
            get { return _item; }
            private set
            {
                _item = value;
            }
        }

        /// <summary>
        /// Gets the dsp domain containing or to contain the Dsp IO item.
        /// </summary>
        public DomainName DomainName
        {
            get { return _domainName; }
            private set
            {
                _domainName = value;
            }
        }

        /// <summary>
        /// Creates/Rebuilds/Reclaims composite trees from the given object.
        /// </summary>
        public class EditorAttributeMethodTree
        {
            private readonly Registry<T0> _registry;

            /// <summary>
            /// Initializes a new instance.
            /// </summary>
            /// <param name="registry">The registry against which trees are created/rebuilt.</param>
            public EditorAttributeMethodTree(Registry<T0> registry)
            {
                PriroraAssert.Assert(registry != null, "registry != null");

                _registry = registry;
            }

            #region Properties

            /// <summary>
            /// Gets the current domain manager of the registry.
            /// </summary>
            public DomainsManager PublishLine
            {
                // The manager is read from the registry on every access, so lookups use whichever
                // manager the registry holds at that moment.
                get { return _registry.DomainsManager; }
            }

            #region Methods

            #region IO Items

            /// <summary>
            /// Rebuilds an entire tree from the Dsp item at the specified location.
            /// This method returns null if there is no Dsp item at the domain's address.
            /// </summary>
            /// <param name="domain">The domain containing the Dsp item around which to rebuild the tree.</param>
            /// <returns>A tree built around the element in the domain at the specified location.</returns>
            public ActivityEventArgsMethodTree<T0> RebuildServer(Domain domain)
            {
                PriroraAssert.Assert(domain != null, "domain != null");

                int leg;
                // The registry sets leg here. It is only used when an item is found.
                T0 routable = _registry.GetByAddress(domain.Address, out leg);
                if (routable == null)
                {
                    return null;
                }

                // The domain name comes from looking up the address in the current manager, not
                // from the passed domain object.
                var tree = new ActivityEventArgsMethodTree<T0>
                {
                    DomainName = PublishLine.Lookup(domain.Address),
                    DspObject = new RoutableLeg<T0>(routable, leg)
                };

                return tree;
            }

            /// <summary>
            /// Rebuilds an entire tree from the given Dsp item.
            /// This method returns null if the item's address is fully masked.
            /// </summary>
            /// <param name="routable">The physical Dsp item around which to rebuild the tree.</param>
            /// <returns>A tree built around the given element.</returns>
            public ActivityEventArgsMethodTree<T0> RebuildServer(RoutableLeg<T0> routable)
            {
                Address parentAddress = _registry.GetAddress(routable.Routable);
                // A fully masked address means the item has no usable location, so no tree is
                // built and no lookup is made.
                if (parentAddress.IsFullyMasked)
                {
                    return null;
                }

                if (!parentAddress.IsComponent)
                {
                    // A non-component address is nested one level by the leg, so the domain lookup
                    // resolves the leg's own address rather than its parent's.
                    parentAddress = parentAddress.CreateNested((ushort)routable.Leg);
                }

                DomainName domainName = PublishLine.Lookup(parentAddress);

                var tree = new ActivityEventArgsMethodTree<T0>
                {
                    DomainName = domainName,
                    DspObject = routable
                };

                return tree;
            }

            #endregion
            #endregion
            #endregion
        }

        #region IEquatable

        /// <summary>
        /// Checks the given object for equality.
        /// </summary>
        /// <param name="obj">The object to check.</param>
        /// <returns>Whether the objects are equivalent.</returns>
        public override bool Equals(object obj)
        {
            // Any other type becomes null here, so the comparison returns false.
            return Equals(obj as ActivityEventArgsMethodTree<T0>);
        }

        /// <summary>
        /// Checks the given object for equality.
        /// </summary>
        /// <param name="other">The object to check.</param>
        /// <returns>Whether the objects are equivalent.</returns>
        public bool Equals(ActivityEventArgsMethodTree<T0> other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static Equals treats two null parts as equal and never calls a method on a null
            // part.
            return Equals(DspObject, other.DspObject) && Equals(DomainName, other.DomainName);
        }

        /// <summary>
        /// Gets a unique hashcode for this instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // DspObject's hash is multiplied by 397 before the XOR (multiplication binds tighter),
            // so swapping the two hashes changes the result, and a null part counts as 0. For
            // example, hashes 2 and 5 give 794 ^ 5 = 799. This must stay consistent with Equals.
            return (DspObject != null ? DspObject.GetHashCode() : 0) * 397 ^ (DomainName != null ? DomainName.GetHashCode() : 0);
        }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            // Output looks like "Name (item [leg 2])".
            return string.Format("{0} ({1} [leg {2}])", DomainName, DspObject.Routable, DspObject.Leg);
        }
        #endregion
    }
}
