/*
 * Abstract base that implements ILoadsInAssignerScope with a LoadInScope that does nothing with
 * the scope it receives.
 */
using PRIRORA.UIFramework.Assigner;


namespace UIFramework.Assigner
{
    internal abstract class DockingPaneProviderBuilderType : ILoadsInAssignerScope
    {
        protected DockingPaneProviderBuilderType()
        {
        }


        public void LoadInScope(AssignerScope assignerScope)
        {
        }
    }
}
