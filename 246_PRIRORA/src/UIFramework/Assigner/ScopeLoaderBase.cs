/*
 * Abstract ILoadsInAssignerScope base whose LoadInScope ignores the given scope and returns at
 * once.
 */
using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assigner
{
	internal abstract class ScopeLoaderBase : ILoadsInAssignerScope
	{
	    protected ScopeLoaderBase()
	    {}

		public void LoadInScope(AssignerScope assignerScope)
		{
		}
    }
}
