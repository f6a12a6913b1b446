/*
 * Implements the REQuests command, which prints each routing device followed by its
 * outstanding-request diagnostic string. GetDevices starts from RoutingDevice.All. When the
 * optional name argument is given, it keeps only devices whose Name or ActualName contains that
 * text. PrintRequests then formats each remaining device through DescribeRequests, or reports that
 * none are left.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class RequestsCommand : Command
    {
        public RequestsCommand()
        {
        }

        private static readonly Argument NameFilterArg = new OptionalArgument(
            "name",
            "Partial name filter.");

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "REQuests",
                    "Print outstanding routing API requests.",
                    PrintRequests,
                    NameFilterArg);
            }
        }

        private void PrintRequests(UserArgumentValues args)
        {
            RoutingDevice[] devices = GetDevices(args);
            // An empty array covers both cases, either no devices at all or a filter that matched
            // nothing.
            if (devices.Length == 0)
            {
                Console.WriteLine("No devices.");
                return;
            }
            foreach (var device in devices.Select(DescribeRequests))
            {
                Console.WriteLine(device);
            }
        }

        private static RoutingDevice[] GetDevices(UserArgumentValues args)
        {
            var info = new NameFilter();
            var devices = RoutingDevice.All.AsEnumerable();
            // The argument value is written straight into the filter's field, so the Where
            // predicate below tests against it.
            if (args.GetValueForArgument(NameFilterArg.Name, out info.partialName))
            {
                devices = devices.Where(info.Matches);
            }
            return devices.ToArray();
        }

        private StringBuilder DescribeRequests(RoutingDevice device)
        {
            var builder = new StringBuilder();
            builder.AppendLine(device.ToString());
            builder.AppendLine(device.GetRequestsDiagnosticString());
            return builder;
        }

        private sealed class NameFilter
        {
            public string partialName;

            internal bool Matches(RoutingDevice device)
            {
                // This is a case-sensitive substring test on either name. For example, the filter
                // "ixer" matches a device named "Mixer-1", but "IXER" does not.
                return device.Names.Name.Contains(this.partialName) || device.Names.ActualName.Contains(this.partialName);
            }
        }
    }
}
