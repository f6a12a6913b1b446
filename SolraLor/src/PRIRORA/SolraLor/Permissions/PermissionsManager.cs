using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor.Permissions
{
    /// <summary>
    /// The permissions clients hold on domains. A client without a permission on an address is
    /// its owner, with default priority and limited control.
    /// </summary>
    public sealed class PermissionsManager
    {
        private readonly List<Permission> m_permissions = new List<Permission>();

        private readonly DomainsManager m_domains;

        public PermissionsManager(DomainsManager domains)
        {
            m_domains = domains;
        }

        /// <summary>
        /// Raised when a permission is put in place, new or in place of one for the same client
        /// and target.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<Permission>> PermissionAdjusted;

        /// <summary>
        /// Raised before a permission goes, while routes made under it can still be found.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<Permission>> PermissionToBeDeregistered;

        /// <summary>
        /// A copy of the permissions.
        /// </summary>
        public Permission[] Permissions
        {
            get
            {
                lock (m_permissions)
                {
                    return m_permissions.ToArray();
                }
            }
        }

        /// <summary>
        /// Puts the permission in place of one for the same client and target:
        /// <see cref="Result.Registered"/> if none was held, <see cref="Result.ExistsButAdjusted"/>
        /// if one was, <see cref="Result.Exists"/> (and nothing changes) when an equal permission
        /// is held already.
        /// </summary>
        public Result Register(Permission permission)
        {
            bool adjusted;
            lock (m_permissions)
            {
                if (m_permissions.Contains(permission))
                {
                    return Result.Exists;
                }

                adjusted = m_permissions.RemoveAll(held => held.AppliesTo == permission.AppliesTo && held.Target == permission.Target) > 0;
                m_permissions.Add(permission);
            }

            PermissionAdjusted?.Invoke(this, new RegistrationEventArgs<Permission>(permission));
            return adjusted ? Result.ExistsButAdjusted : Result.Registered;
        }

        /// <summary>
        /// Makes the permission the one held for its client and target, whether one was held or
        /// not; <see cref="Result.Registered"/> once it is.
        /// </summary>
        public Result Adjust(Permission permission)
        {
            Register(permission);
            return Result.Registered;
        }

        /// <summary>
        /// False when no equal permission is held.
        /// </summary>
        public bool Deregister(Permission permission)
        {
            lock (m_permissions)
            {
                if (!m_permissions.Contains(permission))
                {
                    return false;
                }
            }

            PermissionToBeDeregistered?.Invoke(this, new RegistrationEventArgs<Permission>(permission));
            lock (m_permissions)
            {
                return m_permissions.Remove(permission);
            }
        }

        /// <summary>
        /// The address with the permission that governs the client's use of it: the one with the
        /// narrowest target among those given to the client, or an owner's permission of default
        /// priority and limited control if none is.
        /// </summary>
        public AuthenticatedAddress GetAuthenticatedAddress(Address address, Address clientAddress)
        {
            Permission permission = Permissions.TargetingDomainsWithin(address).ApplyingTo(clientAddress).OrderByDomain().FirstOrDefault()
                ?? new Permission(clientAddress, address);
            return new AuthenticatedAddress(address, permission);
        }

        /// <summary>
        /// The registered domain holding an owner's permission on the address (the narrowest
        /// such permission governs), or null.
        /// </summary>
        public Domain GetOwnerOf(Address address)
        {
            Permission permission = Permissions.TargetingDomainsWithin(address).WithOwnerLevel(OwnerLevel.Owner)
                .Where(candidate => candidate.AppliesTo != address).OrderByDomain().FirstOrDefault();
            return permission == null ? null : m_domains.GetDomain(permission.AppliesTo);
        }
    }
}
