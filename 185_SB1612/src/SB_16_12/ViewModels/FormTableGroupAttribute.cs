/*
 * Marks a member with an assignable-control attribute that forwards handlerCount and a
 * DanteModuleParameterId to its base.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
	internal class FormTableGroupAttribute : AssignableControlAttribute
	{
		public FormTableGroupAttribute(string handlerCount, DanteModuleParameterId generatorList) :
			base(handlerCount, generatorList)
		{
		}
	}
}
