/*
 * Marks a member with a sealed assignable-control attribute, so no further subclasses exist; it
 * forwards handlerCount and a CompensatedAnalogueInputParameterId.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
	internal sealed class TreeNodeScopeGroupAttribute: AssignableControlAttribute
	{
		public TreeNodeScopeGroupAttribute(string handlerCount, CompensatedAnalogueInputParameterId generatorList) :
			base(handlerCount, generatorList)
		{
		}
	}
}
