/*
 * Prints each routing device's outstanding routing API requests, optionally limited to devices
 * whose names contain a given text. GetFilteredDevices builds the device array, then PrintRequests
 * writes one block per device: its ToString line followed by its requests diagnostic string.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class PrintRequestsCommand : 
        Command
    {
        public PrintRequestsCommand()
        {
        }

        private static readonly Argument nameFilterArg = new OptionalArgument(
            "name", "Partial name filter.");

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("REQuests", "Print outstanding routing API requests.",
                    PrintRequests, new[] { nameFilterArg });
            }
        }

        private void PrintRequests(UserArgumentValues args)
        {
            RoutingDevice[] devices = GetFilteredDevices(args);

            if (devices.Length == 0)
            {
                Console.WriteLine("No devices.");
                return;
            }

            foreach (StringBuilder report in devices.Select(i =>
                new StringBuilder().AppendLine(i.ToString()).
                AppendLine(i.GetRequestsDiagnosticString())))
            {
                Console.WriteLine(report);
            }
        }

        /// <summary>
        /// This class lets the out call write the optional argument straight into a field, and the
        /// Matches method group then reads that field when Where runs.
        /// </summary>
        private class NameFilter
        {
            public string partialName;

            public bool Matches(RoutingDevice device)
            {
                // This is a case-sensitive substring test on either name. Filter "Amp" matches a
                // device named "Amp-2" or one whose actual name is "StageAmp", but not "amp-2".
                return device.Names.Name.
                    Contains(partialName) ||
                    device.Names.ActualName.Contains(partialName);
            }
        }

        private static RoutingDevice[] GetFilteredDevices(UserArgumentValues args)
        {
            var filter = new NameFilter();
            var devices = RoutingDevice.All.AsEnumerable();
            // When the argument is absent, no filter is applied and every device in
            // RoutingDevice.All is listed.
            if (args.GetValueForArgument(nameFilterArg.Name, out filter.partialName))
                devices = devices.Where(filter.Matches);

            return devices.ToArray();
        }
    }
}
