/*
 * Subclasses AssignableControlAttribute, passing a string and a DanteModuleParameterId unchanged
 * to the base constructor and adding nothing else.
 */
namespace SB_32_24.ViewModels
{
	using PRIRORA.SB_32_24;
	using PRIRORA.UIFramework.Assigner.Annotations;

	internal class BuilderDesignerConditionInfo : AssignableControlAttribute
	{
		public BuilderDesignerConditionInfo(
			string activeManager,
			DanteModuleParameterId wrapperSet)
			: base(activeManager, wrapperSet)
		{
		}
	}
}
