/*
 * Builds the OfflineSetup command level and fills it with the Cmd of every imported offline setup
 * command once MEF has satisfied the imports. The same level object is exposed both by the
 * property and by BuildCmd.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
	/// <summary>
	/// Offline setup diagnostics command subtree.
	/// </summary>
	[Export(typeof(IDeviceCommand)), Export, PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class OptionsServiceConditionInfo : InitComponentImporter<IOfflineSetupCommand>, IDeviceCommand
	{
		private readonly CmdLevel commandLevel = new CmdLevel("OfflineSetup", "Dante I/O Device offline setup diagnostics.");

		#region Implementation of IDeviceCommand

		public CmdLevel NavigateTreeNodeAndDisconnectNetwork
		{
			get { return this.commandLevel; }
		}

		#endregion

		#region Overrides of InitComponentImporter<IOfflineSetupCommand>

		/// <summary>
		/// Adds the commands of all imported offline setup commands.
		/// </summary>
		protected override void HandleImportsSatisfied()
		{
			// The base handler runs first, and the loop then reads Components.
			base.HandleImportsSatisfied();

			foreach (IOfflineSetupCommand command in this.Components)
			{
				// Each import's BuildCmd is called once here, so every command appears once in the
				// level.
				this.commandLevel.AddCmd(command.BuildCmd());
			}
		}

		#endregion

		#region Implementation of IDeviceCommand

		/// <summary>
		/// This returns the same shared level instance on every call, just as the property does.
		/// </summary>
		public CmdBase BuildCmd()
		{
			return this.commandLevel;
		}

		#endregion
	}
}
