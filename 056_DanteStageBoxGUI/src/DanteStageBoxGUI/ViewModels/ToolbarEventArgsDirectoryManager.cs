/*
 * Unsealed AssignableControlAttribute subclass restricted to an AnalogueOutputParameterId first
 * address.
 */
namespace DanteStageBoxGUI.ViewModels 
{
	using System;
	using PRIRORA.UIFramework.Assigner.Annotations;
	using PRIRORA.TempestDante.IODevice.ViewModels;
	using PRIRORA.DanteStageBox;
	using PRIRORA.Utils;

	class ToolbarEventArgsDirectoryManager : AssignableControlAttribute
	{
		/// <summary>
		/// Forwards both arguments to the base with null as its third argument, so this constructor
		/// cannot set that value.
		/// </summary>
		public ToolbarEventArgsDirectoryManager(String captionID, AnalogueOutputParameterId firstAddress)
			: base(captionID, firstAddress, null)
		{ }
	}
}
