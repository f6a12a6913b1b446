/*
 * Opens a connection to the local device by blocking on the asynchronous factory call, then prints
 * whether it produced a device.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class OpenLocalDeviceCommand : 
        Command
    {
        public OpenLocalDeviceCommand()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("OPENLocal",
                    "Open a connection to the local device",
                    OpenLocalDevice);
            }
        }

        private void OpenLocalDevice()
        {
            Task<RoutingDevice> localTask = DeviceFactory.BuildLocalDeviceAsync(null);
            // Wait blocks the command until the build finishes. A faulted task makes it throw an
            // AggregateException instead of reaching the null check, so a null result is the only
            // failure reported here.
            localTask.Wait();
            if (localTask.Result == null)
            {
                Console.WriteLine("Failed to open connection to local device.");
                return;
            }
            Console.WriteLine("Successfully opened connection to local device.");
        }
    }
}
