/*
 * Sealed AssignableControlAttribute subclass restricted to a CompensatedDeviceParameterId first
 * address, adding nothing else.
 */
namespace DanteStageBoxGUI.ViewModels 
{
	using System;
	using PRIRORA.UIFramework.Assigner.Annotations;
	using PRIRORA.TempestDante.IODevice.ViewModels;
	using PRIRORA.DanteStageBox;
	using PRIRORA.Utils;

	sealed class DockingPaneScopeDirectoryManager : AssignableControlAttribute
	{
		/// <summary>
		/// The caption ID and address reach the base untouched, and the base's third argument is
		/// always null.
		/// </summary>
		public DockingPaneScopeDirectoryManager(String captionID, CompensatedDeviceParameterId firstAddress)
			: base(captionID, firstAddress, null)
		{ }
	}
}
