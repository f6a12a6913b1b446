/*
 * Abstract base whose LoadInScope does nothing, so loading into any assigner scope has no effect.
 */
using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assigner
{
    internal abstract class StubConverterDatabaseEditor : ILoadsInAssignerScope
    {
        protected StubConverterDatabaseEditor() { }

        public void LoadInScope(AssignerScope assignerScope)
        {
        }
    }
}
