/*
 * Adds a SHOWdevices command to a command level; running it writes each device hosted by
 * DanteDevicesHost to the console, one per line, in its ToString form. It is exported as an
 * ICommand so that composition importers of ICommand can collect it.
 */
using System;
using System.ComponentModel.Composition;
using JetBrains.Annotations;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DanteStageBox.Driver
{
    [Export(typeof (ICommand))]
    internal class ShowDevicesCommand : ICommand
    {
        public const String CommandName = "SHOWdevices";
        public const String CommandDescription = "Shows all stage boxes.";


        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(new Cmd(CommandName, CommandDescription, ShowDevices));
        }

        private void ShowDevices([NotNull] UserArgumentValues arguments)
        {
            // Lists every hosted device without filtering to stage boxes, and the user arguments
            // are not read.
            foreach (DeviceDriverBase device in DanteDevicesHost.Instance.HostedDevices)
            {
                Console.WriteLine(device);
            }
        }
    }
}
