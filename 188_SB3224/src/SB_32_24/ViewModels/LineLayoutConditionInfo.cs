/*
 * Subclasses AssignableControlAttribute, passing a string and a DigitalInputParameterId unchanged
 * to the base constructor and adding nothing else.
 */
namespace SB_32_24.ViewModels
{
	using PRIRORA.SB_32_24;
	using PRIRORA.UIFramework.Assigner.Annotations;

	internal class LineLayoutConditionInfo : AssignableControlAttribute
	{
		public LineLayoutConditionInfo(
			string activeManager,
			DigitalInputParameterId wrapperSet)
			: base(activeManager, wrapperSet)
		{
		}
	}
}
