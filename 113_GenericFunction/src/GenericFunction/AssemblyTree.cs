/*
 * Eight-value enumeration taken as an argument by RegistryProvider.BatchBuildOutline and
 * TeltanexScope.QuoteDeployment.
 */
using PRIRORA.GenericFunctionLib;


namespace PRIRORA.GenericFunctionLib {
    public enum AssemblyTree {
        queryID,
        activeFont,
        sessionCache,
        uriHandle,
        pathCache,
        uriCache,
        previousHandler,
        activePropStore
    }
}
