/*
 * An attribute that hands a name and an AnalogueOutputParameterId to AssignableControlAttribute,
 * passing null for the base's third argument.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
	/// <summary>
	/// Not sealed, so other attributes can derive from it.
	/// </summary>
	internal class AnalogueOutputControlAttribute : AssignableControlAttribute
	{
		public AnalogueOutputControlAttribute(string name, AnalogueOutputParameterId parameterId) : base(name, parameterId, null)
		{
		}
	}
}
