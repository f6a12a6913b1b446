/*
 * AssignableControlAttribute subclass whose first address must be an AnalogueInputParameterId; it
 * is not sealed, so other classes can derive from it.
 */
namespace DanteStageBoxGUI.ViewModels 
{
	using System;
	using PRIRORA.TempestDante.IODevice.ViewModels;
	using PRIRORA.UIFramework.Assigner.Annotations;
	using PRIRORA.DanteStageBox;
	using PRIRORA.Utils;

	class DiskDictionaryDirectoryManager : AssignableControlAttribute
	{
		/// <summary>
		/// Both arguments go straight to the base, and the third base argument is fixed at null.
		/// </summary>
		public DiskDictionaryDirectoryManager(String captionID, AnalogueInputParameterId firstAddress)
			: base(captionID, firstAddress, null)
		{ }
	}
}
