/*
 * Groups every exported IOfflineSetupCommand under one OfflineSetup command level and exposes that
 * level as a device command. The commands arrive as imported Components. Once imports are
 * satisfied, each command's BuildCmd result is added to the level, and Level and BuildCmd both
 * return that same level.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(IDeviceCommand))]
    internal sealed class OfflineSetupDeviceCommand : InitComponentImporter<IOfflineSetupCommand>, IDeviceCommand
    {
        private readonly CmdLevel cmdLevel = new CmdLevel("OfflineSetup", "Dante I/O Device offline setup diagnostics.");

        public OfflineSetupDeviceCommand()
        {
        }

        public CmdLevel Level => cmdLevel;

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            // Commands are added to the level in the order Components enumerates them.
            foreach (var i in Components)
            {
                cmdLevel.AddCmd(i.BuildCmd());
            }
        }

        public CmdBase BuildCmd()
        {
            return cmdLevel;
        }
    }
}
