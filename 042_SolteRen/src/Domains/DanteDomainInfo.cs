using System;
using System.Net.Sockets;
using static SolteRen.Module1;

namespace SolteRen.Domains
{
    /// <summary>
    /// Contains Dante Domain information
    /// </summary>
    /// <remarks>
    /// The domain information describes device attributes relevant to a domain independent
    /// of a particular manager client interface. It is primarily intended as an internal
    /// implementation data item although providing a public definition does allow for coding
    /// of tailored user defined policy.
    /// </remarks>
    public class DanteDomainInfo : IEquatable<DanteDomainInfo>
    {
        #region Public properties

        /// <summary>
        /// Returns whether the domain is an ad hoc domain
        /// </summary>
        public bool IsAdHocDomain
        {
            get
            {
                // Ad hoc and managed status come from the uuid, so m_uuid must be set before these
                // properties are read.
                return m_uuid.IsAdHocDomainUuid;
            }    
        }

        /// <summary>
        /// Returns whether the domain is an managed domain
        /// </summary>
        public bool IsManagedDomain
        {
            get
            {
                return m_uuid.IsManagedDomainUuid;
            }
        }

        /// <summary>
        /// Gets the Domain UUID which uniquely identifies the domain
        /// </summary>
        public DanteDomainUuid Uuid
        {
            get
            {
                return m_uuid;
            }
        }

        /// <summary>
        /// Gets the access control policy associated with this domain
        /// </summary>
        public DanteAccessPolicy AccessControlPolicySummary
        {
            get
            {
                return m_accessControlPolicySummary;
            }
        }

        /// <summary>
        /// Gets the user-defined name associated with the domain
        /// </summary>
        /// <remarks>
        /// If the target is ad-hoc, this string SHOULD be an empty string
        /// </remarks>
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Gets the user-defined clocking subdomain associated with this domain
        /// </summary>
        /// <remarks>
        /// The exclusive clocking domain name SHOULD be empty if this device does not belong to any
        /// exclusive clocking domain or if the target is ad-hoc.
        /// </remarks>
        public string ClockSubdomainName
        {
            get
            {
                return m_clockSubdomainName;
            }
        }

        /// <summary>
        /// Gets the user-defined role associated with this domain
        /// </summary>
        /// <remarks>
        /// This string SHOULD be empty if the target is ad-hoc.
        /// </remarks>
        public string Role
        {
            get
            {
                return m_role;
            }
        } 
        #endregion

        #region Public interfaces

        /// <summary>
        /// Returns whether this instance is equivalent to <paramref name="other"/>
        /// </summary>
        public virtual bool Equals(DanteDomainInfo other)
        {
            // A null other is never equal; this check also keeps the member comparisons below from
            // running against null.
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }

            if (!m_uuid.Equals(other.m_uuid))
            {
                return false;
            }

            if (m_accessControlPolicySummary != other.m_accessControlPolicySummary)
            {
                return false;
            }

            // The string comparisons call Equals on this instance's fields, so m_name,
            // m_clockSubdomainName and m_role must be non-null or this throws.
            if (!m_name.Equals(other.m_name))
            {
                return false;
            }

            if (!m_clockSubdomainName.Equals(other.m_clockSubdomainName))
            {
                return false;
            }

            return m_role.Equals(other.m_role);
        }

        /// <summary>
        /// Returns whether this instance is equivalent to <paramref name="obj"/>
        /// </summary>
        public override bool Equals(object obj)
        {
            // Requires the exact runtime type to match, so a subclass instance never equals a base
            // instance even with identical fields, keeping the comparison symmetric.
            return !Object.ReferenceEquals(obj, null) && obj.GetType() == GetType() && Equals((DanteDomainInfo)obj);
        }

        /// <summary>
        /// Returns the hashcode for this instance
        /// </summary>
        public override int GetHashCode()
        {
            // Combines the same five fields that Equals compares, so equal instances give equal
            // hash codes; each step multiplies the running value by 397 and XORs the next field.
            // Like Equals, this throws if any string field is null.
            int hashCode = m_uuid.GetHashCode();
            hashCode = ((int)m_accessControlPolicySummary ^ (hashCode * 397));
            hashCode = (m_name.GetHashCode() ^ (hashCode * 397));
            hashCode = (m_clockSubdomainName.GetHashCode() ^ (hashCode * 397));
            return (m_role.GetHashCode() ^ (hashCode * 397));
        }
        #endregion

        #region Data
        private DanteDomainUuid m_uuid;
        private DanteAccessPolicy m_accessControlPolicySummary;
        private String m_name;
        private String m_clockSubdomainName;
        private String m_role;
        #endregion
    }
}
