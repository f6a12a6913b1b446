/*
 * StageBoxCommandLevel imports every exported stage box ICommand. Once imports are satisfied, it
 * has each command register itself on one STAGEbox level, which BuildCmd hands out.
 * ShowDevicesCommand is one such export and prints each hosted device.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Platform.Composition;

using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Gathers the stage box <see cref="PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand"/>s
    /// into a device command level.
    /// </summary>
    [Export(typeof (IDeviceCommand))]
    internal sealed class StageBoxCommandLevel : InitComponentImporter<PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand>, IDeviceCommand
    {
        /// <summary>
        /// Created once, so every BuildCmd call returns the same level with the same registered
        /// commands.
        /// </summary>
        private readonly CmdLevel level =
            new CmdLevel("STAGEbox", "PRIRORA Network IO Stage Box commands.");

        public StageBoxCommandLevel()
        {
        }

        public CmdBase BuildCmd()
        {
            return level;
        }

        protected override void HandleImportsSatisfied()
        {
            // Base handling runs first, and then each imported command adds itself to the level.
            base.HandleImportsSatisfied();

            foreach (var command in Components)
            {
                command.AddToLevel(level);
            }
        }
    }

    [Export(typeof (PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand))]
    internal class ShowDevicesCommand : PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand
    {
        public const string CommandName = "SHOWdevices";
        public const string CommandDescription = "Shows all stage boxes.";
        public ShowDevicesCommand()
        {
        }

        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(
                new Cmd(
                    CommandName,
                    CommandDescription,
                    new CmdArgsDelegate(ShowDevices)));
        }

        private void ShowDevices(UserArgumentValues arguments)
        {
            // Lists every hosted device, not only stage boxes, using each device's string form.
            foreach (var device in DanteDevicesHost.Instance.HostedDevices)
            {
                Console.WriteLine(device);
            }
        }
    }
}
