/*
 * Subclasses AssignableControlAttribute, passing a string and a ChannelSwitchInputParameterId
 * unchanged to the base constructor and adding nothing else.
 */
namespace SB_32_24.ViewModels
{
	using PRIRORA.SB_32_24;
	using PRIRORA.UIFramework.Assigner.Annotations;

	internal class DiskFactoryConditionInfo : AssignableControlAttribute
	{
		public DiskFactoryConditionInfo(
			string activeManager,
			ChannelSwitchInputParameterId wrapperSet)
			: base(activeManager, wrapperSet)
		{
		}
	}
}
