/*
 * Extension that maps a sequence of IconDesigner items to their GenericAssignerFunction objects;
 * Select defers the mapping until the result is enumerated.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.GenericFunctionLib
{
    public static class ControlDesigner
    {
        public static IEnumerable<MethodStack> LoadPage(this IEnumerable<IconDesigner> nextPropStore)
        {
            return nextPropStore.Select(SearchPartition);
        }

        private static MethodStack SearchPartition(IconDesigner nextPropStore)
        {
            return nextPropStore.GenericAssignerFunction;
        }
    }
}
