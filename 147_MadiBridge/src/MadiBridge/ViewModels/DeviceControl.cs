/*
 * Assignable-control attribute whose control path is "MadiBridge.Device." followed by the control
 * name.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	internal class DeviceControl : AssignableControlAttribute
	{
		public DeviceControl(string name, string controlName)
			: base(name, @"MadiBridge.Device."+controlName)
		{
		}

		/// <summary>
		/// Uses the name as the control name too, so DeviceControl("DeviceReset") passes
		/// "MadiBridge.Device.DeviceReset" to the base.
		/// </summary>
		public DeviceControl(string name)
			: this(name, name)
		{
		}
	}
}
