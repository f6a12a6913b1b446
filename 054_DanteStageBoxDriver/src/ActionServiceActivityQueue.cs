/*
 * Adds a console command, exported for composition, that walks every device hosted by the Dante
 * devices host singleton and prints each one on its own line using the device's string form.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DanteStageBox.Driver
{
    [Export(typeof(PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand))]
    internal class ActionServiceActivityQueue : PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand, PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        public const string CommandName = "SHOWdevices";

        public const string CommandDescription = "Shows all stage boxes.";

        public void AddToLevel(CmdLevel level)
        {
            // The name and description are passed as literals matching the constants above.
            level.AddCmd(new Cmd("SHOWdevices", "Shows all stage boxes.", ShowDevices));
        }

        private void ShowDevices(UserArgumentValues arguments)
        {
            foreach (PRIRORA.IODevice.DeviceDriverBase device in ((PRIRORA.IODevice.DevicesHost)DanteDevicesHost.Instance).HostedDevices)
            {
                Console.WriteLine(device);
            }
        }
    }
}
