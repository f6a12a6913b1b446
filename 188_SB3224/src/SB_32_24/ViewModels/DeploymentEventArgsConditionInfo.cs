/*
 * Subclasses AssignableControlAttribute; the constructor only accepts an AnalogueInputParameterId,
 * so the base receives that identifier type alongside the string, unchanged.
 */
namespace SB_32_24.ViewModels
{
	using PRIRORA.SB_32_24;
	using PRIRORA.UIFramework.Assigner.Annotations;

	internal class DeploymentEventArgsConditionInfo : AssignableControlAttribute
	{
		public DeploymentEventArgsConditionInfo(
			string activeManager,
			AnalogueInputParameterId wrapperSet)
			: base(activeManager, wrapperSet)
		{
		}
	}
}
