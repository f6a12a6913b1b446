/*
 * Opens or reuses a connection to a named remote device from the console, and is exported through
 * MEF as a Command. Execute reads the mandatory device name and warns when the MEF-imported
 * browser does not list that name. It then asks the inherited GetOrOpenConnectionToDevice for the
 * device and prints either a failure or the connection's current state.
 */
using PRIRORA.CmdInterp;

using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class OpenRemoteCommand : Command
    {
        /// <summary>
        /// MEF composition fills this field. It must be set before Execute runs, because
        /// WarnIfUnknownDevice dereferences it.
        /// </summary>
        [Import]
        private IProvidesBrowser browserProvider;

        public OpenRemoteCommand() : base()
        {}

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("OPENRemote",
                         "Open a connection to a remote device",
                         Execute,
                         CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            String name;
            args.GetValueForArgument("device name", out name);

            //Warn if mentioning unknown device
            WarnIfUnknownDevice(name);

            //Get or open device
            var device = GetOrOpenConnectionToDevice(name);

            if(device == null)
            {
                Console.WriteLine("Failed to open connection to \"{0}\".", name);
            }
            else
            {
                Console.WriteLine("Connection to \"{0}\" is now in state: {1}.", name, device.State);
            }
        }

        private void WarnIfUnknownDevice(String deviceName)
        {
            // The match uses exact, case-sensitive string equality on device names. A miss only
            // prints a warning, and the connection attempt still follows in Execute.
            if(!browserProvider.Browser.AllDevices.Any(n => n.Name.Equals(deviceName)))
            {
                Console.WriteLine("Warning: device \"{0}\" is unknown to the browser.", deviceName);
            }
        }
    }
}
