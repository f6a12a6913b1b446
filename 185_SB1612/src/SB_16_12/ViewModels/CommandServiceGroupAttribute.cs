/*
 * Marks a member with an assignable-control attribute whose constructor accepts only an
 * AnalogueInputParameterId alongside handlerCount.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
	internal class CommandServiceGroupAttribute : AssignableControlAttribute
	{
		public CommandServiceGroupAttribute(string handlerCount, AnalogueInputParameterId generatorList) :
			base(handlerCount, generatorList)
		{
		}
	}
}
