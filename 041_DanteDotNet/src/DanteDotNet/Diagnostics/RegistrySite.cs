/*
 * Implements a command that finds an already open device connection by the mandatory device name
 * argument, disposes that device and reports its name. No device is disposed when none matches.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class RegistrySite : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        public override Cmd Cmd => new Cmd("CLOSE", "Close an open connection to a device", Execute, CommonDiagnostics.MandatoryDeviceNameArg);

        private void Execute(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            // The name is read before Dispose so that the message printed afterwards can still
            // show it.
            string deviceName = device.Names.Name;

            device.Dispose();

            Console.WriteLine("Successfully closed connection to \"{0}\".", deviceName);
        }
    }
}
