/*
 * Defines contract version 2.0 and a History sequence that yields it as the only supported
 * version.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo;

namespace PRIRORA.BlacklightIIBridge
{
    public static class ContractVersions
    {
        public static readonly Version VersionTwoPointZero = new Version(2, 0);

        public static IEnumerable<Version> History
        {
            get
            {
                // Versions yielded here reach DeviceContractsAttribute, which copies History into
                // an array.
                yield return VersionTwoPointZero;
            }
        }
    }
}
