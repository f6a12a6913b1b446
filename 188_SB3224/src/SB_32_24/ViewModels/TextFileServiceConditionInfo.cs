/*
 * Sealed subclass of AssignableControlAttribute that passes a string and a
 * CompensatedAnalogueInputParameterId unchanged to the base constructor, adding nothing else.
 */
namespace SB_32_24.ViewModels
{
	using PRIRORA.SB_32_24;
	using PRIRORA.UIFramework.Assigner.Annotations;

	internal sealed class TextFileServiceConditionInfo : AssignableControlAttribute
	{
		public TextFileServiceConditionInfo(
			string activeManager,
			CompensatedAnalogueInputParameterId wrapperSet)
			: base(activeManager, wrapperSet)
		{
		}
	}
}
