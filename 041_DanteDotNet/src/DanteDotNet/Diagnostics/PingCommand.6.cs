/*
 * Provides the PING diagnostic command, exported through MEF as a routing command. Its Cmd binds
 * the PING keyword, a help string and a mandatory device-name argument to PingDevice. PingDevice
 * looks up a device that is already known and sends it a ping whose reply is printed to the
 * console.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.Diagnostics;
using SolteRen;
using SolteRen.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics {
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class PingCommand : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        public PingCommand() : base() { }

        public override Cmd Cmd {
            get {
                return new Cmd(
                    "PING",
                    "Ping a Dante routing device",
                    PingDevice,
                    CommonDiagnostics.MandatoryDeviceNameArg
                );
            }
        }

        void PingDevice(UserArgumentValues args) {
            RoutingDevice stored = GetExistingDeviceFromArg(args);
            // Without a stored device the command ends here and no request is sent.
            if (stored == null) {
                return;
            }

            PingRequest request = new PingRequest() {
                Callback = (reply) => Console.WriteLine(
                    "Ping reply from " + stored.Names.ActualName)
            };
            stored.Ping(request);
        }
    }
}
