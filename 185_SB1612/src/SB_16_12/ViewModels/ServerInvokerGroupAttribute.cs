/*
 * Marks a member with an assignable-control attribute, handing handlerCount and an
 * AnalogueOutputParameterId straight to AssignableControlAttribute.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
	internal class ServerInvokerGroupAttribute : AssignableControlAttribute
	{
		public ServerInvokerGroupAttribute(string handlerCount, AnalogueOutputParameterId generatorList) :
			base(handlerCount, generatorList)
		{
		}
	}
}
