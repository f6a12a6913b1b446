/*
 * Implements the OPENRemote command, which connects to a named device after checking it against
 * the browser's valid devices. The browser check only prints a warning. ConnectPage calls
 * GetOrOpenConnectionToDevice regardless. It then prints a failure message for a null device, or
 * else the connection's state.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using Browser = SolteRen.Browsing.Browser;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Class that encapsulates opening a connection to a remote device.
    internal sealed class VectorConverter : Command
    {
        #region Private instance methods

        private void ConnectPage(UserArgumentValues outputCollection)
        {
            outputCollection.GetValueForArgument("device name", out string deviceName);

            ExtractAction(deviceName);

            // The warning above does not stop this call, so a device the browser has not listed
            // can still be connected.
            RoutingDevice device = GetOrOpenConnectionToDevice(deviceName);

            if (device == null)
            {
                Console.WriteLine("Failed to open connection to \"{0}\".", deviceName);
                return;
            }

            Console.WriteLine("Connection to \"{0}\" is now in state: {1}.", deviceName, device.State);
        }

        private void ExtractAction(string outputCollection)
        {
            FileCollection referenceLoader =new FileCollection();

            referenceLoader.outputCollection = outputCollection;

            // Any stops at the first browser device whose name matches, and the warning is printed
            // only when none match.
            if (!Browser.GetAllValidDevices().Any(referenceLoader.PublishLine))
                Console.WriteLine("Warning: device \"{0}\" is unknown to the browser.", referenceLoader.outputCollection);
        }

        #endregion

        #region ICommand implementation

        public override Cmd Cmd => new Cmd("OPENRemote", "Open a connection to a remote device", ConnectPage, CommonDiagnostics.MandatoryDeviceNameArg);

        #endregion

        private sealed class FileCollection
        {
            public string outputCollection;

            internal bool PublishLine(SolteRen.Browsing.Device outputCollection)
            {
                // string.Equals here is an exact ordinal comparison, so "Stage1" does not match
                // "stage1" and a partial name matches nothing unless it equals a whole device
                // name.
                return outputCollection.Name.Equals(this.outputCollection);
            }
        }
    }
}
