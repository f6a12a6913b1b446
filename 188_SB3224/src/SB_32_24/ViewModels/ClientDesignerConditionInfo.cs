/*
 * Subclasses AssignableControlAttribute, passing a string and a DeviceParameterId unchanged to the
 * base constructor and adding nothing else.
 */
namespace SB_32_24.ViewModels
{
	using PRIRORA.SB_32_24;
	using PRIRORA.UIFramework.Assigner.Annotations;

	internal class ClientDesignerConditionInfo : AssignableControlAttribute
	{
		public ClientDesignerConditionInfo(
			string activeManager,
			DeviceParameterId wrapperSet)
			: base(activeManager, wrapperSet)
		{
		}
	}
}
