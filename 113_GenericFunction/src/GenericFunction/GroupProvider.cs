/*
 * Two-value enumeration passed as the last argument of RegistryProvider.ShowBuilder.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib {
    public enum GroupProvider {
        queryID,
        activeFont
    }
}
