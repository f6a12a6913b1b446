/*
 * Abstract base for types that can be loaded within an assigner scope; its LoadInScope accepts the
 * scope and performs no work.
 */
namespace UIFramework.Assigner
{
    internal abstract class AssignerScopeLoaderBase : PRIRORA.UIFramework.Assigner.ILoadsInAssignerScope
    {
        protected AssignerScopeLoaderBase()
        {
        }

        public void LoadInScope(PRIRORA.UIFramework.Assigner.AssignerScope assignerScope)
        {
        }
    }
}
