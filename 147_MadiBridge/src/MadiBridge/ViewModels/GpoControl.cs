/*
 * Assignable-control attribute whose control path is "MadiBridge.GpioOutput." followed by the
 * control name.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	internal class GpoControl : AssignableControlAttribute
	{
		/// <summary>
		/// Lets the path differ from the name: ("LocalOwnershipSwitch", "LocalOwnership.Switch")
		/// gives "MadiBridge.GpioOutput.LocalOwnership.Switch".
		/// </summary>
		public GpoControl(string name, string controlName)
			: base( name, @"MadiBridge.GpioOutput."+controlName )
		{}

		public GpoControl(string name)
			: this(name, name)
		{
		}
	}
}
