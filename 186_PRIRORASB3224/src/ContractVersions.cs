using System.Collections.Generic;
using PRIRORA.WelveZo;

namespace PRIRORA.SB_32_24
{
    public static class ContractVersions
    {
        /// <summary>
        /// Contract version 1.0, the baseline that InitialVersionFeature attaches to enums and
        /// members.
        /// </summary>
        public static readonly Version VersionOnePointZero =
            new Version(versionMajor: 1, versionMinor: 0);

        public static readonly Version VersionTwoPointZero =
            new Version(versionMajor: 2, versionMinor: 0);

        public static readonly Version VersionThreePointZero =
            new Version(versionMajor: 3, versionMinor: 0);

        /// <summary>
        /// Ordered oldest to newest. DeviceContractsAttribute copies this sequence, so a new
        /// contract version must be appended here as well.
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
