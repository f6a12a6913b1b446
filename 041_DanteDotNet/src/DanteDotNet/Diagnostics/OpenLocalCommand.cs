/*
 * Adds a parameterless OPENLocal routing command that builds a routing device for the local
 * machine and reports on the console whether that worked. Execute blocks on the asynchronous
 * factory call, so the command returns only once the outcome is known.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class OpenLocalCommand : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        public OpenLocalCommand()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("OPENLocal", "Open a connection to the local device", Execute);
            }

        }

        private void Execute()
        {
            Task<RoutingDevice> makeDevice = DeviceFactory.BuildLocalDeviceAsync();
            makeDevice.Wait();
            var d = makeDevice.Result;
            // A null result from the factory counts as failure. On success the device reference is
            // not kept here.
            if (d == null)
            {
                Console.WriteLine("Failed to open connection to local device.");
                return;
            }
            Console.WriteLine("Successfully opened connection to local device.");
        }
    }
}
