/*
 * Groups every exported IOfflineSetupCommand under one OfflineSetup command level and exposes that
 * level as a single device command. Once imports are satisfied, each imported component builds its
 * command and the result is added to the shared level, which Level and BuildCmd both return.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Represents a type that builds a grouping of user instructions for interacting with
    /// Dante I/O device offline setup configurations.
    /// </summary>
    [Export]
    [Export(typeof(IDeviceCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class OfflineSetupCommandLevel : 
        InitComponentImporter<IOfflineSetupCommand>, 
        IDeviceCommand
    {
        readonly CmdLevel level = new CmdLevel(
            "OfflineSetup",
            "Dante I/O Device offline setup diagnostics.");

        public CmdLevel Level
        {
            get 
            {
                return this.level;
            }
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            // Base handling runs before this loop reads Components. Each component's BuildCmd is
            // called once here, and every result goes into the one shared level.
            foreach (var command in this.Components)
            {
                this.level.AddCmd(command.BuildCmd());
            }
        }

        public CmdBase BuildCmd()
        {
            return this.level;
        }
    }
}
