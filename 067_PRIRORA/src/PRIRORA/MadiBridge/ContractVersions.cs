/*
 * Holds the contract versions known to MadiBridge and yields them oldest first; the
 * device-contracts attribute turns that sequence into its version list.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo;

namespace PRIRORA.MadiBridge {
    public static class ContractVersions {
        public static readonly Version PreContractsImplicitVersion = WelveZo.Version.None;
        public static readonly Version VersionOnePointZero = new Version(1, 0);

        public static IEnumerable<Version> History {
            get {
                yield return PreContractsImplicitVersion;
                yield return VersionOnePointZero;
            }
        }
    }
}
