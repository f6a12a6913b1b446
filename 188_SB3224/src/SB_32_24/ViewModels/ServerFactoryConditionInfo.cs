/*
 * Subclasses AssignableControlAttribute, passing a string and an AnalogueOutputParameterId
 * unchanged to the base constructor and adding nothing else.
 */
namespace SB_32_24.ViewModels
{
	using PRIRORA.SB_32_24;
	using PRIRORA.UIFramework.Assigner.Annotations;

	internal class ServerFactoryConditionInfo : AssignableControlAttribute
	{
		public ServerFactoryConditionInfo(
			string activeManager,
			AnalogueOutputParameterId wrapperSet)
			: base(activeManager, wrapperSet)
		{
		}
	}
}
