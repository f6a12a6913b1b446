using System.Collections.Generic;
using PRIRORA.WelveZo;

namespace PRIRORA.ZenleLin
{
    public static class ContractVersions
    {
        /// <summary>
        /// Parameters marked as original features are tied to this implicit version rather than to
        /// 1.0.
        /// </summary>
        public static readonly Version PreContractsImplicitVersion = Version.None;
        public static readonly Version VersionOnePointZero = new Version(1, 0);
        public static readonly Version VersionTwoPointZero = new Version(2, 0);

        /// <summary>
        /// The History contains all contract versions, past and present, as they become available.
        /// The Device will declare these versions publicly via the InstanceDescriptor Properties mechanism.
        /// </summary>
        public static IEnumerable<Version> History
        {
            get
            {
                // Order runs oldest to newest; new versions are appended after the last entry so
                // earlier positions stay unchanged.
                yield return PreContractsImplicitVersion;
                yield return VersionOnePointZero;
                yield return VersionTwoPointZero;
            }
        }
    }
}
