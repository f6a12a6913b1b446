/*
 * Lets an assignable-control attribute pair a control name with a device parameter ID.
 */
namespace BlacklightIIBridge.ViewModels
{
	using PRIRORA.BlacklightIIBridge;
	using PRIRORA.UIFramework.Assigner.Annotations;

	internal class DeviceAssignableControlAttribute : AssignableControlAttribute
	{
		/// <summary>
		/// Forwards both arguments to the base constructor, always passing null as its third
		/// argument.
		/// </summary>
		public DeviceAssignableControlAttribute(string controlName, DeviceParameterId parameterId) : base(controlName, parameterId, null)
		{
		}
	}
}
