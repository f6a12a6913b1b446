/*
 * Adds the PING command, which resolves a device from the shared mandatory device-name argument.
 * It then sends that device a ping request whose callback prints a reply line with the device's
 * actual name.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using SolteRen;

namespace PRIRORA.DanteDotNet.Diagnostics
{

    [Export(typeof(Command))]
    internal sealed class PingCommand : Command
    {
        public PingCommand()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "PING",
                    "Ping a Dante routing device",
                    PingDevice,
                    CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        private void PingDevice(UserArgumentValues args)
        {
            RoutingDevice device = GetExistingDeviceFromArg(args);
            if (device == null)
            {
                return;
            }

            var request = new PingRequest
            {
                Callback = (p) => Console.WriteLine("Ping reply from " + device.Names.ActualName),
            };

            device.Ping(request);
        }
    }
}
