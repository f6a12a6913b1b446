/*
 * Groups all imported Stage Box commands under one STAGEbox level, exported as a device command.
 * Once imports are satisfied, each command adds itself to that level.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Composition;
using ICommand = PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// Command level holding all exported Stage Box commands.
	/// </summary>
	[Export(typeof(IDeviceCommand))]
	internal sealed class DirectoryTable : InitComponentImporter<ICommand>, IDeviceCommand
	{
		#region Fields
		private readonly CmdLevel commandLevel = new CmdLevel("STAGEbox", "PRIRORA Network IO Stage Box commands.");
		#endregion

		/// <summary>
		/// Returns the same level instance on every call, so commands added later still appear
		/// through it.
		/// </summary>
		public CmdBase BuildCmd() => commandLevel;

		protected override void HandleImportsSatisfied()
		{
			base.HandleImportsSatisfied();
			foreach (ICommand command in Components)
				command.AddToLevel(commandLevel);
		}
	}
}
