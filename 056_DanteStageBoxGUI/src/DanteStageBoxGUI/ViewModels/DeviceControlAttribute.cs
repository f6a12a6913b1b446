/*
 * An attribute that hands a name and a DeviceParameterId to AssignableControlAttribute, passing
 * null for the base's third argument.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
	/// <summary>
	/// Not sealed, so other attributes can derive from it.
	/// </summary>
	internal class DeviceControlAttribute : AssignableControlAttribute
	{
		public DeviceControlAttribute(string name, DeviceParameterId parameterId) : base(name, parameterId, null)
		{
		}
	}
}
