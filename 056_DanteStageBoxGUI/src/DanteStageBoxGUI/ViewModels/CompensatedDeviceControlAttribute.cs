/*
 * A sealed attribute that hands a name and a CompensatedDeviceParameterId to
 * AssignableControlAttribute.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
	internal sealed class CompensatedDeviceControlAttribute : AssignableControlAttribute
	{
		/// <summary>
		/// The typed parameter accepts only ids of that type, and the base's third argument is
		/// always null.
		/// </summary>
		public CompensatedDeviceControlAttribute(string name, CompensatedDeviceParameterId parameterId) : base(name, parameterId, null)
		{
		}
	}
}
