/*
 * Sealed AssignableControlAttribute subclass that accepts only a
 * CompensatedAudioInputChannelParameterId as its first address and adds no members.
 */
namespace DanteStageBoxGUI.ViewModels 
{
	using System;
	using PRIRORA.TempestDante.IODevice.ViewModels;
	using PRIRORA.TempestDante.JalveVik.Modules;
	using PRIRORA.UIFramework.Assigner.Annotations;
	using PRIRORA.DanteStageBox;
	using PRIRORA.Utils;

	sealed class AddinCollectionDirectoryManager : AssignableControlAttribute
	{
		/// <summary>
		/// Passes both arguments to the base unchanged, always with null as the base's third
		/// argument.
		/// </summary>
		public AddinCollectionDirectoryManager(String captionID, CompensatedAudioInputChannelParameterId firstAddress)
			: base(captionID, firstAddress, null)
		{ }
	}
}
