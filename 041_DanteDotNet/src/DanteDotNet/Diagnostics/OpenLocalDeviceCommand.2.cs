namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.Routing;

    /// <summary>Sets up a local device connection.</summary>
    /// <remarks>Rough and ready implementation, no validation of args/responses etc.</remarks>
    internal sealed class OpenLocalDeviceCommand : Command
    {
        /// <summary>
        /// Gets the definition of the command itself.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("OPENLocal", "Open a connection to the local device", this.Run);
            }
        }

        /// <summary>
        /// Invoked when the command is run.
        /// </summary>
        private void Run()
        {
            // Blocks on the task's Result, so the console waits until the build finishes; a fault
            // in the task surfaces as an AggregateException here.
            var localDevice = DeviceFactory.BuildLocalDeviceAsync(null).Result;

            // A null result is the only failure this command reports; it does not check the
            // connection state.
            if (localDevice == null)
            {
                Console.WriteLine("Failed to open connection to local device.");
                return;
            }

            Console.WriteLine("Successfully opened connection to local device.");
        }
    }
}
