/*
 * Prints the pending routing API requests of each known routing device, optionally narrowed to
 * devices whose name contains a given text. Execute takes the filtered snapshot, reports when it
 * is empty, and otherwise writes each device's description followed by its request diagnostics.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class RequestsCommand : Command
    {
        static readonly Argument NameFilterArgument = new OptionalArgument("name", "Partial name filter.");

        public override Cmd Cmd => new Cmd(
            "REQuests",
            "Print outstanding routing API requests.",
            Execute,
            NameFilterArgument);

        void Execute(UserArgumentValues args)
        {
            RoutingDevice[] devices = GetFilteredDevices(args);
            if (devices.Length < 1)
            {
                Console.WriteLine("No devices.");
                return;
            }

            // Each device gets its own builder, and the AppendLine after the diagnostics string
            // leaves a blank line between devices.
            foreach (StringBuilder builder in devices.Select(d => new StringBuilder()
                         .AppendLine(d.ToString())
                         .AppendLine(d.GetRequestsDiagnosticString())))
            {
                Console.WriteLine(builder);
            }
        }

        static RoutingDevice[] GetFilteredDevices(UserArgumentValues args)
        {
            IEnumerable<RoutingDevice> devices = RoutingDevice.All.AsEnumerable();
            // The filter is a case-sensitive substring match against both the configured and the
            // actual name, so a match on either one selects the device.
            if (args.GetValueForArgument(NameFilterArgument.Name, out string filter))
                devices = devices.Where(d =>
                    d.Names.Name.Contains(filter)
                    || d.Names.ActualName.Contains(filter));

            return devices.ToArray();
        }
    }
}
