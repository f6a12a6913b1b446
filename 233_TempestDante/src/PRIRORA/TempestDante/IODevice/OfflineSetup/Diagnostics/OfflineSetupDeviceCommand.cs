using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// The <see cref="IDeviceCommand"/> component that represents the 'OfflineSetup' subcommand in the driver.
    /// </summary>
    [Export(typeof (IDeviceCommand))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineSetupDeviceCommand : InitComponentImporter<IOfflineSetupCommand>, IDeviceCommand
    {
        /// <summary>
        /// The command level.
        /// </summary>
        private readonly CmdLevel cmdLevel = new CmdLevel("OfflineSetup",
            "Dante I/O Device offline setup diagnostics.");

        /// <summary>
        /// Constructs the command.
        /// </summary>
        public OfflineSetupDeviceCommand()
        {
        }

        /// <summary>
        /// The command level.
        /// </summary>
        public CmdLevel CommandLevel
        {
            get { return cmdLevel; }
        }

        /// <summary>
        /// Constructs all commands that have been imported and registers them.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            // The base handling runs first so that Components holds the imported commands before
            // they are registered.
            base.HandleImportsSatisfied();

            // Each imported command is added to this level once, at composition, because the part
            // is shared.
            foreach (var component in Components)
            {
                cmdLevel.AddCmd(component.BuildCmd());
            }
        }

        #region IDeviceCommand

        /// <summary>
        /// The level itself is the command, so every subcommand is reached under "OfflineSetup".
        /// </summary>
        public CmdBase BuildCmd()
        {
            return cmdLevel;
        }

        #endregion
    }
}
