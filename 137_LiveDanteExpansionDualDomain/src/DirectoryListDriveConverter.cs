/*
 * Exposes a LiveDanteExpansion command level. Once imports are satisfied, the level is filled with
 * the Cmd of every imported ICommand. BuildCmd returns that same level object each time it is
 * called.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveDanteExpansion.DualDomain
{
	[Export(typeof(IDeviceCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DirectoryListDriveConverter : InitComponentImporter<ICommand>, IDeviceCommand
	{
		private readonly CmdLevel m_commandLevel = new CmdLevel("LiveDanteExpansion", "PRIRORA Live Dante Expansion commands.");

		public CmdBase BuildCmd() => m_commandLevel;

		protected override void HandleImportsSatisfied()
		{
			base.HandleImportsSatisfied();
			foreach (var command in base.Components)
				m_commandLevel.AddCmd(command.Cmd);
		}
	}
}
