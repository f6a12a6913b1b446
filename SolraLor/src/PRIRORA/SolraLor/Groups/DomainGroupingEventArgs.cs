using System;

namespace PRIRORA.SolraLor.Groups
{
    /// <summary>
    /// Tells of a domain put in a group (or taken out of one).
    /// </summary>
    public class DomainGroupingEventArgs : EventArgs
    {
        public DomainGroupingEventArgs(Address address, GroupingID groupingId)
        {
            Address = address;
            GroupingID = groupingId;
        }

        public Address Address { get; private set; }

        public GroupingID GroupingID { get; private set; }
    }
}
