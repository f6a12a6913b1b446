namespace DanteStageBoxGUI.ViewModels
{
	using System;
	using PRIRORA.UIFramework.Assigner.Annotations;
	using PRIRORA.DanteStageBox;
	using PRIRORA.Utils;
	using PRIRORA.TempestDante.IODevice.ViewModels;

#pragma warning disable 612

	class AspectStackDirectoryManager : AssignableControlAttribute
	{
		/// <summary>
		/// Always supplies null as the base's third argument.
		/// </summary>
		public AspectStackDirectoryManager(String captionID, DeviceParameterId firstAddress)
			: base(captionID, firstAddress, null)
		{ }
	}
}
