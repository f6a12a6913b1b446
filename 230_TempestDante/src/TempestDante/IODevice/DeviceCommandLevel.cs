/*
 * Gathers every imported IDeviceCommand into one IODevice diagnostics command level and, through
 * ICommand, hangs that level under a parent level.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICommand))]
    internal sealed class DeviceCommandLevel : InitComponentImporter<IDeviceCommand>, ICommand
    {
        private readonly CmdLevel level = new CmdLevel("IODevice", "Dante I/O Device diagnostics.");

        public DeviceCommandLevel()
        {
        }

        public CmdLevel Level => level;

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            // After base import handling, each imported component adds the single command returned
            // by its BuildCmd.
            foreach (var component in base.Components)
            {
                level.AddCmd(component.BuildCmd());
            }
        }

        void ICommand.AddToLevel(CmdLevel parentLevel)
        {
            // The whole level is added as one sub-level, so its commands appear under IODevice in
            // the parent.
            parentLevel.AddCmd(level);
        }
    }
}
