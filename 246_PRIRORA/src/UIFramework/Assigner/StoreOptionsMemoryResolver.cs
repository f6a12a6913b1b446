/*
 * Implements scope loading as a no-op: LoadInScope ignores its argument.
 */
using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assigner {
    internal abstract class StoreOptionsMemoryResolver : ILoadsInAssignerScope
        {
            public void LoadInScope(AssignerScope assignerScope) {

            }
        }
}
