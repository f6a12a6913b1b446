/*
 * Marks a member with a sealed assignable-control attribute, so no further subclasses exist; it
 * forwards handlerCount and a CompensatedDeviceParameterId.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
	internal sealed class ConditionManagerGroupAttribute: AssignableControlAttribute
	{
		public ConditionManagerGroupAttribute(string handlerCount, CompensatedDeviceParameterId generatorList) :
			base(handlerCount, generatorList)
		{
		}
	}
}
