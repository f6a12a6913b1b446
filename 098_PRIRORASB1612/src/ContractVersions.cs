/*
 * Defines the two contract versions, 2.0 and 3.0. History is an iterator that yields them oldest
 * first and runs again on each enumeration.
 */
using System.Collections.Generic;

using PRIRORA.WelveZo;

namespace PRIRORA.SB_16_12 {
    public static class ContractVersions {
        public static readonly Version VersionTwoPointZero = new Version(2, 0);

        public static readonly Version VersionThreePointZero = new Version(3, 0);

        public static IEnumerable<Version> History {
            get {
                yield return VersionTwoPointZero;
                yield return VersionThreePointZero;
            }
        }
    }
}
