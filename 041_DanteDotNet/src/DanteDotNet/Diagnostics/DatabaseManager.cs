/*
 * Implements OPENLocal, which builds a connection to the local device and reports whether it
 * succeeded.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class DatabaseManager : Command
    {
        public DatabaseManager()
        {
            
        }

        public override Cmd Cmd
        {
            get { return new Cmd("OPENLocal", "Open a connection to the local device", EnableDeployment); }
        }

        private void EnableDeployment()
        {
            var rd = DeviceFactory.BuildLocalDeviceAsync();
            // Blocks the command until the asynchronous build finishes. A null Result is treated
            // as failure.
            rd.Wait();
            if (rd.Result == null)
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
