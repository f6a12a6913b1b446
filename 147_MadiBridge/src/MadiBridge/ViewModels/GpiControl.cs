/*
 * Assignable-control attribute whose control path is "MadiBridge.GpioInput." followed by the
 * control name.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	internal class GpiControl : AssignableControlAttribute
	{
		public GpiControl(string name, string controlName)
			: base(name, @"MadiBridge.GpioInput."+controlName)
		{
		}

		/// <summary>
		/// Uses the name as the control name too, so GpiControl("State") passes
		/// "MadiBridge.GpioInput.State" to the base.
		/// </summary>
		public GpiControl(string name)
			: this(name, name)
		{
		}
	}
}
