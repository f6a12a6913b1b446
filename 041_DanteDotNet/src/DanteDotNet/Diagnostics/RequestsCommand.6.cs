/*
 * Prints the outstanding routing API requests of every known RoutingDevice, optionally narrowed by
 * a partial name. GetFilteredDevices applies the filter and builds an array, and Execute reports
 * when that array is empty. Otherwise BuildRequestsDescription renders each remaining device and
 * Execute writes it out.
 */
using PRIRORA.CmdInterp;

using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;

using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class RequestsCommand : Command
    {
        /// <summary>
        /// The argument is optional, so omitting it lists all devices.
        /// </summary>
        private static readonly Argument nameFilterArg              = new OptionalArgument("name",
                                                                                         "Partial name filter.");
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("REQuests",
                               "Print outstanding routing API requests.",
                               Execute,
                               nameFilterArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            var devices = GetFilteredDevices(args);

            if (devices.Length == 0)
            {
                Console.WriteLine("No devices.");
                return;
            }

            foreach (var description in devices.Select(BuildRequestsDescription))
            {
                Console.WriteLine(description);
            }
        }

        private static RoutingDevice[] GetFilteredDevices(UserArgumentValues args)
        {
            var devices = RoutingDevice.All.AsEnumerable();

            string name;

            //filter device name patterns if any provided
            if (args.GetValueForArgument(nameFilterArg.Name, out name))
            {
                // A device is kept when the filter text is a substring of either its Name or its
                // ActualName. Contains is ordinal and case-sensitive, so the filter "amp" keeps
                // "amp-1" but not "Amp-1".
                devices = devices.Where(device => device.Names.Name.Contains(name) || device.Names.ActualName.Contains(name));
            }

            // Building an array lets Execute test Length and then enumerate the devices once.
            return devices.ToArray();
        }

        private static StringBuilder BuildRequestsDescription(RoutingDevice device)
        {
            // Both lines end with AppendLine, and Console.WriteLine adds one more newline, so
            // consecutive devices are separated by a blank line.
            return new StringBuilder()
                .AppendLine(device.ToString())
                .AppendLine(device.GetRequestsDiagnosticString());
        }
    }
}
