/*
 * Marks a member with an assignable-control attribute whose constructor admits only a
 * ChannelSwitchInputParameterId beside handlerCount.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
	internal class ProjectSettingsGroupAttribute : AssignableControlAttribute
	{
		public ProjectSettingsGroupAttribute(string handlerCount, ChannelSwitchInputParameterId generatorList) :
			base(handlerCount, generatorList)
		{
		}
	}
}
