/*
 * Defines contract versions 1.0, 2.0 and 3.0, which the version attributes use to mark when a
 * feature was added.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo;

namespace PRIRORA.SB_32_24
{
    public static class ContractVersions
    {
        public static readonly Version VersionOnePointZero =
            new Version(major: 1, minor: 0);

        public static readonly Version VersionTwoPointZero =
            new Version(major: 2, minor: 0);

        public static readonly Version VersionThreePointZero =
            new Version(major: 3, minor: 0);

        /// <summary>
        /// A lazy iterator that runs again on each enumeration and yields the versions oldest
        /// first; a new version must be added here as well, or DeviceContractsAttribute will not
        /// include it.
        /// </summary>
        public static IEnumerable<Version> History
        {
            get
            {
                yield return VersionOnePointZero;
                yield return VersionTwoPointZero;
                yield return VersionThreePointZero;
            }
        }
    }
}
