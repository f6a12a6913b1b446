/*
 * Opens a connection to the local device from the console and reports whether it worked, and is
 * exported through MEF as a Command. Execute blocks on the asynchronous build and treats a null
 * result as failure.
 */
using PRIRORA.CmdInterp;

using System;
using System.ComponentModel.Composition;

using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class OpenLocalCommand : Command
    {
        public OpenLocalCommand() : base()
        {}

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("OPENLocal",
                               "Open a connection to the local device",
                               Execute);
            }
        }

        private void Execute()
        {
            var deviceTask = DeviceFactory.BuildLocalDeviceAsync(null);
            // Wait blocks the command thread until the build finishes. A faulted task surfaces
            // here as an AggregateException, not as a null result.
            deviceTask.Wait();

            if (deviceTask.Result == null)
            {
                Console.WriteLine("Failed to open connection to local device.");
            }
            else
            {
                Console.WriteLine("Successfully opened connection to local device.");
            }
        }
    }
}
