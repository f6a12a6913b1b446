/*
 * Adds a REQuests console command that prints each open routing device followed by its
 * outstanding-request diagnostics. An optional name argument narrows the devices first; if none
 * remain, the command prints "No devices." instead.
 */
using System;
using System.Linq;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class EmulatorInvokerDriveConverter : Routing.Command
    {
        private static readonly Argument nameFilter = new OptionalArgument("name", "Partial name filter.");

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("REQuests", "Print outstanding routing API requests.", CmdCallback, nameFilter);
            }
        }

        private void CmdCallback(UserArgumentValues args)
        {
            // A filter that matches nothing also leads to "No devices.", not only a lack of open
            // devices.
            RoutingDevice[] devices = GetDevicesToUse(args);
            if (devices.Length == 0)
            {
                Console.WriteLine("No devices.");

                return;
            }

            // Each device gets its own builder holding two lines, its ToString text and then its
            // request diagnostics, printed as one block.
            foreach (StringBuilder sb in devices.Select(d =>
                new StringBuilder().AppendLine(d.ToString())
                .AppendLine(d.GetRequestsDiagnosticString())))
            {
                Console.WriteLine(sb);
            }
        }

        private static RoutingDevice[] GetDevicesToUse(UserArgumentValues args)
        {
            var devices = RoutingDevice.GetAllOpenRoutingDevices().AsEnumerable();
            string partialName;
            if (args.GetValueForArgument(nameFilter.Name, out partialName))
            {
                // string.Contains is case-sensitive, so the filter "Amp" matches "Amp-1" but not
                // "amp-1". A device matches on either its Name or its ActualName.
                devices = devices.Where(d =>
                    d.Names.Name.Contains(partialName) || d.Names.ActualName.Contains(partialName));
            }
            return devices.ToArray();
        }
    }
}
