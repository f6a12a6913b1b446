/*
 * Marks a member with an assignable-control attribute, restricting the id argument to
 * DigitalOutputParameterId and forwarding both arguments to the base.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
	internal class DockingPaneInfoGroupAttribute : AssignableControlAttribute
	{
		public DockingPaneInfoGroupAttribute(string handlerCount, DigitalOutputParameterId generatorList) :
			base(handlerCount, generatorList)
		{
		}
	}
}
