/*
 * Two-value enumeration passed to TeltanexScope.SelectIcon as its third argument.
 */
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib {
    public enum BuilderDictionary {
        queryID,
        activeFont
    }
}
