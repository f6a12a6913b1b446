/*
 * Collects every exported IOfflineSetupCommand under one "OfflineSetup" CmdLevel, which is itself
 * exported as an IDeviceCommand. After MEF satisfies the imports, each imported command's BuildCmd
 * result is added to the level.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy    (CreationPolicy.Shared)]
    [Export                (typeof(IDeviceCommand))]
    [Export]
    internal sealed class OfflineSetupCommandLevel : InitComponentImporter<IOfflineSetupCommand>,
                                            IDeviceCommand
    {
        private readonly CmdLevel cmdLevel = new CmdLevel("OfflineSetup",
                                                          "Dante I/O Device offline setup diagnostics.");

        public CmdLevel Level
        {
            get { return cmdLevel; }
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (IOfflineSetupCommand command in Components)
                cmdLevel.AddCmd(command.BuildCmd());
        }

        /// <summary>
        /// Returns the same CmdLevel instance on every call, so all callers share the commands
        /// added during import.
        /// </summary>
        public CmdBase BuildCmd()
        {
            return cmdLevel;
        }
    }
}
