/*
 * Sealed subclass of AssignableControlAttribute that passes a string and a
 * CompensatedDeviceParameterId unchanged to the base constructor, adding nothing else.
 */
namespace SB_32_24.ViewModels
{
	using PRIRORA.SB_32_24;
	using PRIRORA.UIFramework.Assigner.Annotations;

	internal sealed class ComponentServiceConditionInfo : AssignableControlAttribute
	{
		public ComponentServiceConditionInfo(
			string activeManager,
			CompensatedDeviceParameterId wrapperSet)
			: base(activeManager, wrapperSet)
		{
		}
	}
}
