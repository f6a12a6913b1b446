/*
 * Subclasses AssignableControlAttribute, passing a string and a DigitalOutputParameterId unchanged
 * to the base constructor and adding nothing else.
 */
namespace SB_32_24.ViewModels
{
	using PRIRORA.SB_32_24;
	using PRIRORA.UIFramework.Assigner.Annotations;

	internal class DialogDictionaryConditionInfo : AssignableControlAttribute
	{
		public DialogDictionaryConditionInfo(
			string activeManager,
			DigitalOutputParameterId wrapperSet)
			: base(activeManager, wrapperSet)
		{
		}
	}
}
