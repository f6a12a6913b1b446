/*
 * Carries a list of physical, logical and inherited-label names for domains inside a value event,
 * along with the immutable triple that makes up each entry.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConsoleIO
{
    [DataContract]
    public class DomainNamesValueEventArgs : ValueEventArgs
    {
        private List<DomainDisplayNames> domainNames;

        public DomainNamesValueEventArgs(IEnumerable<DomainDisplayNames> domainNameList)
        {
            // Copies the sequence into a new list; a null sequence throws ArgumentNullException.
            DomainNames = new List<DomainDisplayNames>(domainNameList);
        }

        public DomainNamesValueEventArgs()
        {
            // Leaves DomainNames null, and Clone then keeps it null.
            DomainNames = null;
        }

        [DataMember]
        public List<DomainDisplayNames> DomainNames
        {
            get
            {
                return domainNames;
            }
            private set
            {
                domainNames = value;
            }
        }

        public override object Clone()
        {
            // The copy gets its own list holding the same DomainDisplayNames references, so adding
            // or removing entries on one side doesn't affect the other while the entries
            // themselves stay shared.
            var returnMe = (DomainNamesValueEventArgs)base.Clone();
            if (DomainNames != null)
            {
                returnMe.DomainNames = new List<DomainDisplayNames>(DomainNames.Count);
                DomainNames.ForEach(p => returnMe.DomainNames.Add(p));
            }
            return returnMe;
        }
    }

    public class DomainDisplayNames
    {
        private readonly DomainDisplayName physical;
        private readonly DomainDisplayName logical;
        private readonly string inheritedLabel;

        /// <summary>
        /// No arguments are checked, so any of the three parts may be null.
        /// </summary>
        public DomainDisplayNames(DomainDisplayName physical, DomainDisplayName logical, string inheritedLabel)
        {
            this.physical = physical;
            this.logical = logical;
            this.inheritedLabel = inheritedLabel;
        }

        public DomainDisplayName Physical { get { return physical; } }

        public DomainDisplayName Logical { get { return logical; } }

        public string InheritedLabel { get { return inheritedLabel; } }
    }
}
