/*
 * Abstract base whose LoadInScope does nothing, so loading it in an assigner scope has no effect.
 */
namespace UIFramework.Assigner
{
	internal abstract class EditorConverterConditionInfo : PRIRORA.UIFramework.Assigner.ILoadsInAssignerScope
	{
		protected EditorConverterConditionInfo() { }

		public void LoadInScope(PRIRORA.UIFramework.Assigner.AssignerScope assignerScope)
		{ }
	}
}
