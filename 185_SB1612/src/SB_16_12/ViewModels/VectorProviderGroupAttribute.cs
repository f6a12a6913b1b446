/*
 * Marks a member with an assignable-control attribute, limiting the id argument to
 * DigitalInputParameterId and passing both arguments to the base.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
	internal class VectorProviderGroupAttribute : AssignableControlAttribute
	{
		public VectorProviderGroupAttribute(string handlerCount, DigitalInputParameterId generatorList) :
			base(handlerCount, generatorList)
		{
		}
	}
}
