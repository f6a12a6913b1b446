/*
 * Provides a diagnostic console command, exported through MEF as a stage box ICommand. The
 * constructor receives the shared DevicesHost. AddToLevel registers "SHOWdevices" with no
 * arguments, bound to ShowDevices, which writes each hosted device to the console.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DanteStageBox.Driver
{
	[Export (typeof(PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand))]
    internal class ShowDevicesCommand : PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand, PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        public const string CommandName = "SHOWdevices";

        public const string CommandDescription = "Shows all stage boxes.";

        private readonly IHostsDevices devicesHost;

        [ImportingConstructor]
        internal ShowDevicesCommand ([Import(RequiredCreationPolicy = CreationPolicy.Shared)] DevicesHost host)
        {
            devicesHost = host;
        }

        public void AddToLevel (CmdLevel level)
        {
            // The empty Argument array makes the command take no arguments.
            level.AddCmd (new Cmd (CommandName, CommandDescription, ShowDevices, new Argument [0]));
        }

        private void ShowDevices (UserArgumentValues args)
        {
            foreach (DeviceDriverBase device in devicesHost.HostedDevices) {
                // Console.WriteLine(object) prints each device's ToString. An empty host prints
                // nothing.
                Console.WriteLine (device);
            }
        }
    }
}
