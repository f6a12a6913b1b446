using System;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Permissions
{
    /// <summary>
    /// What the client (or clients) at <see cref="AppliesTo"/> may do with the domains at and
    /// under <see cref="Target"/>. Equal when every part is.
    /// </summary>
    [DataContract(Name = "Permission")]
    public sealed class Permission : IEquatable<Permission>
    {
        [DataMember(Name = "AppliesTo")]
        private Address m_appliesTo;

        [DataMember(Name = "Target")]
        private Address m_target;

        [DataMember(Name = "OwnerLevel")]
        private OwnerLevel m_ownerLevel;

        [DataMember(Name = "Priority")]
        private Priority m_priority;

        [DataMember(Name = "ControlLevel")]
        private ControlLevel m_controlLevel;

        /// <summary>
        /// An owner's permission of default priority and limited control.
        /// </summary>
        public Permission(Address appliesTo, Address target)
            : this(appliesTo, target, OwnerLevel.Owner, Priority.Default, ControlLevel.Limited)
        {
        }

        public Permission(Address appliesTo, Address target, OwnerLevel ownerLevel, Priority priority, ControlLevel controlLevel)
        {
            m_appliesTo = appliesTo;
            m_target = target;
            m_ownerLevel = ownerLevel;
            m_priority = priority;
            m_controlLevel = controlLevel;
        }

        public Address AppliesTo
        {
            get { return m_appliesTo; }
        }

        public Address Target
        {
            get { return m_target; }
        }

        public OwnerLevel OwnerLevel
        {
            get { return m_ownerLevel; }
        }

        public Priority Priority
        {
            get { return m_priority; }
        }

        public ControlLevel ControlLevel
        {
            get { return m_controlLevel; }
        }

        public bool Equals(Permission other)
        {
            return other != null && m_appliesTo == other.m_appliesTo && m_target == other.m_target
                && m_ownerLevel == other.m_ownerLevel && m_priority == other.m_priority && m_controlLevel == other.m_controlLevel;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Permission);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (m_appliesTo.GetHashCode() * 397) ^ m_target.GetHashCode();
            }
        }

        public override string ToString()
        {
            return m_appliesTo + " -> " + m_target + " (" + m_ownerLevel + ", " + m_priority + ", " + m_controlLevel + ")";
        }
    }
}
