/*
 * Three-value enumeration passed as the second argument of RegistryProvider.RebuildEditor.
 */
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib {
    public enum ToolboxAttribute {
        queryID,
        activeFont,
        sessionCache
    }
}
