/*
 * Groups every imported offline setup command under one OfflineSetup command level, which is
 * exported as a device command.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [Export(typeof(IDeviceCommand))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineSetupDeviceCommand : InitComponentImporter<IOfflineSetupCommand>, IDeviceCommand
    {
        private readonly CmdLevel cmdLevel = new CmdLevel("OfflineSetup", "Dante I/O Device offline setup diagnostics.");

        public CmdLevel Level => cmdLevel;

        /// <summary>
        /// When the imports are satisfied, BuildCmd is called once on each imported command and its
        /// result is added to the level, after the base handling has run.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (var command in Components)
                cmdLevel.AddCmd(command.BuildCmd());
        }

        /// <summary>
        /// Every call returns the same CmdLevel instance.
        /// </summary>
        public CmdBase BuildCmd()
        {
            return cmdLevel;
        }
    }
}
