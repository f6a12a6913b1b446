using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Ownership
{
    /// <summary>
    /// Helpers associated with <see cref="DomainId"/>
    /// </summary>
    public static class DomainIdHelpers
    {
        /// <summary>
        /// Only named enum values count as defined, so a value cast from an arbitrary integer fails
        /// this check.
        /// </summary>
        private static readonly HashSet<DomainId> ValidDomainIds = new HashSet<DomainId>(Enum.GetValues(typeof(DomainId)).Cast<DomainId>());
        /// <summary>
        /// An entry counts as indexed only when it carries the attribute and the attribute reports
        /// indexed; entries without the attribute are unindexed. Both sets are built once, at type
        /// initialisation.
        /// </summary>
        private static readonly HashSet<DomainId> IndexedDomainIds = new HashSet<DomainId>(
            from kvp in AttributeHelpers.GetFromEnumEntries<DomainId, IndexedAttribute>()
            where kvp.Value != null && kvp.Value.IsIndexed
            select kvp.Key);

        /// <summary>
        /// Provides a convenient way for users to verify that a provided <see cref="DomainId"/> instance is valid.
        /// </summary>
        /// <param name="domainId"><see cref="DomainId"/> instance to verify</param>
        /// <returns><c>true</c> if valid, <c>false</c> otherwise</returns>
        public static bool IsDefined(this DomainId domainId)
        {
            return ValidDomainIds.Contains(domainId);
        }

        /// <summary>
        /// Provided a convenient way for users to verify that a provided <see cref="DomainId"/> instance is indexed.
        /// </summary>
        /// <param name="domainId"><see cref="DomainId"/> instance to examine</param>
        /// <returns><c>true</c> if indexed, <c>false</c> otherwise</returns>
        public static bool IsIndexed(this DomainId domainId)
        {
            return IndexedDomainIds.Contains(domainId);
        }
    }
}
