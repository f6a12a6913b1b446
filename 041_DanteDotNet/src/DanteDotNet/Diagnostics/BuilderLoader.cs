/*
 * Defines a CLOSE console command that takes a mandatory device name, looks up the open routing
 * device for it and disposes that device to close its connection.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteDotNet.Diagnostics.Routing;
    using System;

    /// <summary>
    /// Command used to close a connection to a device.
    /// </summary>
    internal sealed class BuilderLoader
        : Command
    {
        public BuilderLoader()
            : base()
        {
        }

        /// <summary>
        /// Boilerplate cmd.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("CLOSE", "Close an open connection to a device", CloseConnection, CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        private void CloseConnection(UserArgumentValues args)
        {
            RoutingDevice device = GetExistingDeviceFromArg(args);
            // A null result ends the command without printing anything here.
            if (device == null)
            {
                return;
            }

            // The name is read before Dispose so the success message still uses a value taken from
            // the device while it is open.
            string name = device.Names.Name;
            device.Dispose();

            Console.WriteLine("Successfully closed connection to \"{0}\".", name);
        }
    }
}
