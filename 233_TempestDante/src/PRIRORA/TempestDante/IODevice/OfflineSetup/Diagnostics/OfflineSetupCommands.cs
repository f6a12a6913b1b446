/*
 * Groups every exported IOfflineSetupCommand under one "OfflineSetup" command level and exposes
 * that level as an IDeviceCommand. Once its imports are satisfied, each component builds its Cmd
 * and that Cmd is added to the level. BuildCmd then returns the shared level object itself.
 */
#region Using Directives

using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.UtilsLib.Composition;

#endregion

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [Export, Export(typeof(IDeviceCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineSetupCommands : InitComponentImporter<IOfflineSetupCommand>, IDeviceCommand
    {
        private readonly CmdLevel cmdLevel = new CmdLevel("OfflineSetup", "Dante I/O Device offline setup diagnostics.");

        public OfflineSetupCommands()
        {
        }

        public CmdLevel CommandLevel { get { return cmdLevel; } }

        /// <summary>
        /// The base handling runs before Components is read. Each command is added in the order in
        /// which Components enumerates them.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            //Command registration
            foreach (IOfflineSetupCommand command in Components)
                cmdLevel.AddCmd(command.BuildCmd()); 
        }

        public CmdBase BuildCmd()
        {
            return cmdLevel;
        }
    }
}
