/*
 * A serialisable tree node for routing, where each domain holds display and routing state plus a
 * list of nested child domains. Identity is the AddressString: Equals and GetHashCode compare only
 * it, and UpdateNested matches children by it. UpdateFrom copies state from another tree into this
 * one recursively, keeping existing child objects where addresses match. The Nested setter rejects
 * lists that would form a cycle, Contains searches all descendants, and enumerating a domain
 * yields only its direct children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.RoutingAssignerArgs
{
    #region RoutingDomain

    [DataContract]
    public class RoutingDomain : IDeepCloneable, IEnumerable<RoutingDomain>
    {
        /// <summary>
        /// Backing list for Nested; it may be null, and every reader in this class treats null as
        /// no children.
        /// </summary>
        private List<RoutingDomain> m_nested;

        public RoutingDomain()
        {
        }

        #region Properties

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string AddressString { get; set; }

        [DataMember]
        public IoStyle IoStyle { get; set; }

        [DataMember]
        public bool IsOnline { get; set; }

        [DataMember]
        public bool SubjectIsRoutable { get; set; }

        [DataMember]
        public bool SubjectIsRouted { get; set; }

        [DataMember]
        public bool AnyIsRouted { get; set; }

        [DataMember]
        public List<RoutingDomain> Nested
        {
            get
            {
                return m_nested;
            }
            set
            {
                // Rejects a list holding this object itself, or any item whose descendants include
                // a domain equal to this one; because Equals compares AddressString, a different
                // object with the same address also counts. A null value is accepted and clears
                // the children.
                if (value != null && value.Any(item => ReferenceEquals(item, this) || item.Contains(this)))
                {
                    throw new ArgumentException("Circular reference detected", "value");
                }

                m_nested = value;
            }
        }

        [DataMember]
        public Arrangement Arrangement { get; set; }

        [DataMember]
        public bool IsCollapsible { get; set; }

        #endregion

        #region Other Methods

        /// <summary>
        /// AddressString must be non-null. For example, "10" gives true and "10.2" gives false.
        /// </summary>
        public bool IsHost()
        {
            return !AddressString.Contains(".");
        }

        #endregion

        #region Accessors (read-only)

        public bool HasAnyNested
        {
            get
            {
                // False both when Nested is null and when it is empty.
                List<RoutingDomain> nested = Nested;
                return (nested != null && nested.Count > 0);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Return whether the supplied routing domain is a descendant of this one.
        /// </summary>
        public bool Contains(RoutingDomain routingDomain)
        {
            // A depth-first recursive search. List.Contains uses the overridden Equals, so a
            // different object with the same AddressString counts as contained.
            List<RoutingDomain> nested = Nested;
            return (nested != null && (nested.Contains(routingDomain) || nested.Any(n => n.Contains(routingDomain))));
        }

        /// <summary>
        /// Copies the display and routing flags but not AddressString, IoStyle or Arrangement, then
        /// merges the nested list rather than replacing it.
        /// </summary>
        public void UpdateFrom(RoutingDomain other)
        {
            DisplayName = other.DisplayName;
            IsOnline = other.IsOnline;
            SubjectIsRoutable = other.SubjectIsRoutable;
            SubjectIsRouted = other.SubjectIsRouted;
            AnyIsRouted = other.AnyIsRouted;
            IsCollapsible = other.IsCollapsible;
            UpdateNested(other.Nested);
        }

        private void UpdateNested(IEnumerable<RoutingDomain> routingDomains)
        {
            // Creates an empty list through the setter when none exists, so the merge below works
            // on a live list.
            List<RoutingDomain> myNested = Nested ?? (Nested = new List<RoutingDomain>());
            // A null incoming list is treated as empty, and it is materialised once because it is
            // scanned several times below.
            var routingDomainsArr = (routingDomains ?? Enumerable.Empty<RoutingDomain>()).ToArray();

            myNested.RemoveOrphans(routingDomainsArr);
            var adoptees = myNested.AddAdoptees(routingDomainsArr);

            // Except compares by Equals, so persistent holds the children whose address is not
            // among those returned by AddAdoptees; each is refreshed in place from its
            // same-address incoming domain.
            var persistent = myNested.Except(adoptees).ToArray();
            foreach (var r in persistent)
            {
                var persistent1 = r;

                var rd = routingDomainsArr.FirstOrDefault(rd1 => rd1.AddressString.Equals(persistent1.AddressString));

                // Recurses, so the whole subtree is merged level by level.
                r.UpdateFrom(rd);
            }
        }

        /// <summary>
        /// Clears the three routing flags on this domain only; nested domains keep their values.
        /// </summary>
        public void ResetRoutability()
        {
            AnyIsRouted = false;
            SubjectIsRouted = false;
            SubjectIsRoutable = false;
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Yields the domain, then keeps descending while a domain has exactly one nested child
        /// marked IsCollapsible. For example, if A has a single collapsible child B, and B's single
        /// child C is not collapsible, the result is A, B.
        /// </summary>
        public static IEnumerable<RoutingDomain> Collapse(RoutingDomain routingDomain)
        {
            yield return routingDomain;

            // We may need to recurse.

            var r = routingDomain.Nested;
            if (r != null && r.Count == 1 && r[0].IsCollapsible)
            {
                foreach (var p in Collapse(r[0]))
                {
                    yield return p;
                }
            }
        }

        #endregion

        #region IDeepCloneable

        /// <summary>
        /// Create a new object that is a copy of the current instance, ensuring also that any members that are references are
        /// themselves cloned, recursively.
        /// </summary>
        public object DeepClone()
        {
            // MemberwiseClone copies the m_nested reference too, so the list is replaced below to
            // stop the clone sharing children with this instance.
            RoutingDomain rd = (RoutingDomain)MemberwiseClone();

            var nested = Nested;
            if (nested != null)
            {
                // The assignment goes through the Nested setter, so the cycle check runs on the
                // cloned children.
                rd.Nested = nested.DeepClones().ToList();
            }

            return rd;
        }

        #endregion

        #region IEnumerable<RoutingDomain>

        public IEnumerator<RoutingDomain> GetEnumerator()
        {
            // Reads the field directly; a null list enumerates as empty.
            var nested = m_nested;
            if (nested == null)
            {
                return Enumerable.Empty<RoutingDomain>().GetEnumerator();
            }

            return nested.GetEnumerator();
        }

        #endregion

        public override string ToString()
        {
            string addressString = AddressString;
            var nested = Nested;
            // For example, "Stage at 1.2 [nested: 3]"; a null address prints {no address}, and a
            // null Nested counts as 0.
            return string.Format("{0} at {1} [nested: {2}]", DisplayName, addressString ?? "{no address}", nested != null ? nested.Count : 0);
        }

        public override bool Equals(object obj)
        {
            // Objects of different runtime types never compare equal, even when they have the same
            // address.
            if (ReferenceEquals(obj, null) || obj.GetType() != GetType())
            {
                return false;
            }

            return ReferenceEquals(obj, this) || ((RoutingDomain)obj).AddressString == AddressString;
        }

        public override int GetHashCode()
        {
            var address = AddressString;
            // Consistent with Equals: equal addresses give equal hashes, and a null address hashes
            // to 0.
            return address == null ? 0 : address.GetHashCode();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    #endregion
}
