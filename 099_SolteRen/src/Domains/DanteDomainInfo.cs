/*
 * Holds a managed copy of one domain as reported by native code: a 16-byte uuid, an access policy
 * and three strings. Equality and hashing use all five values, and the ad hoc and managed tests
 * delegate to the uuid.
 */
using System;
using System.Runtime.InteropServices;

namespace SolteRen.Domains
{
    public class DanteDomainInfo : IEquatable<DanteDomainInfo>
    {
        private DanteDomainUuid m_uuid;
        private DanteAccessPolicy m_accessControlPolicySummary;
        private string m_name;
        private string m_clockSubdomainName;
        private string m_role;

        /// <summary>
        /// Copies a domain as the domain handler tells it.
        /// </summary>
        internal unsafe DanteDomainInfo(dante_domain_info info)
        {
            // Copies exactly 16 bytes from the native uuid into a new managed array, so later
            // changes to the native struct do not affect this object.
            var uuid = new byte[16];
            for (int i = 0; i < 16; ++i)
            {
                uuid[i] = info.uuid.data[i];
            }
            m_uuid = new DanteDomainUuid(uuid);
            m_accessControlPolicySummary = (DanteAccessPolicy)info.access_control_policy;
            // Null native strings become empty, so Equals and GetHashCode can call methods on
            // every string field.
            m_name = info.name != null ? new string(info.name) : string.Empty;
            m_clockSubdomainName = info.clock_subdomain_name != null ? new string(info.clock_subdomain_name) : string.Empty;
            m_role = info.role != null ? new string(info.role) : string.Empty;
        }

        public bool IsAdHocDomain
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {   
                return m_uuid.IsAdHocDomainUuid;
            }
        }

        public bool IsManagedDomain
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get 
            {   
                return m_uuid.IsManagedDomainUuid; 
            }
        }

        public DanteDomainUuid Uuid             { get { return m_uuid; } }
        
        public DanteAccessPolicy AccessControlPolicySummary { get { return m_accessControlPolicySummary;} }
        
        public string Name               { get { return m_name; } }
        
        public string ClockSubdomainName { get { return m_clockSubdomainName; } }
        
        public string Role               { get { return m_role; } }

        /// <summary>
        /// Compares field by field, with ordinal string equality. A null other or any differing
        /// field gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Equals(DanteDomainInfo other)
        {
            if (object.ReferenceEquals(other, null)) { return false; }
            if (!m_uuid.Equals(other.m_uuid)) { return false; }
            if (m_accessControlPolicySummary != other.m_accessControlPolicySummary) { return false; }
            if (!m_name.Equals(other.m_name)) { return false; }
            if (!m_clockSubdomainName.Equals(other.m_clockSubdomainName)) { return false; }
            if (!m_role.Equals(other.m_role)) { return false; }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, null)) { return false; }
            if (obj.GetType() != this.GetType()) { return false; } // Required for this to work as base for inheritance.

            return Equals((DanteDomainInfo)obj);
        }

        public override int GetHashCode()
        {
            int result = m_uuid.GetHashCode();
            // Each step multiplies the running value by 397 and XORs in the next field. For
            // example, a uuid hash of 1 and a policy of 2 give 2 ^ 397 = 399 here. Overflow wraps
            // in the default unchecked context.
            result = ((int)m_accessControlPolicySummary) ^ (result * 397);
            result = m_name.GetHashCode() ^ (result * 397);
            result = m_clockSubdomainName.GetHashCode()^(result * 397);
            result = m_role.GetHashCode()^(result * 397);
            return result;
        }
    }
}
