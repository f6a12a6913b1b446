using System;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.Permissions
{
    /// <summary>
    /// An address as a client is allowed to use it, with the permission that allows it. Equal
    /// when address and permission are.
    /// </summary>
    [DataContract(Name = "AuthenticatedAddress")]
    public sealed class AuthenticatedAddress : IEquatable<AuthenticatedAddress>, IDeepCloneable
    {
        [DataMember(Name = "Address")]
        private Address m_address;

        [DataMember(Name = "Permission")]
        private Permission m_permission;

        public AuthenticatedAddress(Address address, Permission permission)
        {
            m_address = address;
            m_permission = permission;
        }

        public Address Address
        {
            get { return m_address; }
        }

        /// <summary>
        /// The permission the client holds on the address.
        /// </summary>
        public Permission Permission
        {
            get { return m_permission; }
        }

        public object DeepClone()
        {
            // Addresses are values and permissions are not changed once made.
            return new AuthenticatedAddress(m_address, m_permission);
        }

        public bool Equals(AuthenticatedAddress other)
        {
            return other != null && m_address == other.m_address && Equals(m_permission, other.m_permission);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AuthenticatedAddress);
        }

        public override int GetHashCode()
        {
            return m_address.GetHashCode();
        }

        public override string ToString()
        {
            return m_address.ToString();
        }
    }
}
