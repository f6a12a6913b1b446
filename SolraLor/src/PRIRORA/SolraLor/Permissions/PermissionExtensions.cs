using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SolraLor.Permissions
{
    /// <summary>
    /// Selections of permissions.
    /// </summary>
    public static class PermissionExtensions
    {
        /// <summary>
        /// The permissions whose target is the address or a domain holding it.
        /// </summary>
        public static IEnumerable<Permission> TargetingDomainsWithin(this IEnumerable<Permission> permissions, Address address)
        {
            return permissions.Where(permission => permission.Target.EqualsOrNests(address));
        }

        /// <summary>
        /// The permissions given to the client at the address or to a domain holding it.
        /// </summary>
        public static IEnumerable<Permission> ApplyingTo(this IEnumerable<Permission> permissions, Address clientAddress)
        {
            return permissions.Where(permission => permission.AppliesTo.EqualsOrNests(clientAddress));
        }

        public static IEnumerable<Permission> WithOwnerLevel(this IEnumerable<Permission> permissions, OwnerLevel ownerLevel)
        {
            return permissions.Where(permission => permission.OwnerLevel == ownerLevel);
        }

        public static IEnumerable<Permission> WithPriority(this IEnumerable<Permission> permissions, Priority priority)
        {
            return permissions.Where(permission => permission.Priority == priority);
        }

        /// <summary>
        /// The narrowest target first, so the first permission is the one that governs.
        /// </summary>
        public static IEnumerable<Permission> OrderByDomain(this IEnumerable<Permission> permissions)
        {
            return permissions.OrderByDescending(permission => permission.Target.QualifiedTo)
                .ThenByDescending(permission => permission.AppliesTo.QualifiedTo);
        }

        /// <summary>
        /// Whether a permission of exclusive control (<see cref="ControlLevel.Control"/>) among
        /// these is held by the client at the address or by another.
        /// </summary>
        public static Exclusivity CheckExclusivityOfDomain(this IEnumerable<Permission> permissions, Address clientAddress)
        {
            Permission[] exclusive = permissions.Where(permission => permission.ControlLevel == ControlLevel.Control).ToArray();
            if (exclusive.Any(permission => !permission.AppliesTo.EqualsOrNests(clientAddress)))
            {
                return Exclusivity.SomeoneElse;
            }

            return exclusive.Length > 0 ? Exclusivity.Self : Exclusivity.None;
        }
    }
}
