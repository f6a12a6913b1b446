/*
 * Defines REQuests, which lists every open routing device, optionally narrowed by a partial name.
 * Each device is printed followed by its outstanding request diagnostics. GetFilteredDevices turns
 * the result into an array, so the empty case can be reported before anything else is printed.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using System;
using System.Linq;
using System.Text;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Provides routing API request diagnostics.
    /// </summary>
    internal sealed class RequestsCommand : Command
    {
        private static readonly Argument NameFilterArg = new OptionalArgument("name", "Partial name filter.");

        /// <summary>
        ///     Gets the command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("REQuests", "Print outstanding routing API requests.", Execute,
                    NameFilterArg);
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

            // Each device yields one block: its ToString line, then its diagnostic string, each
            // ending in a newline. Console.WriteLine adds one more, leaving a blank line between
            // blocks.
            foreach (var text in devices.Select(l => new StringBuilder().AppendLine(l.ToString())
                .AppendLine(l.GetRequestsDiagnosticString())))
                Console.WriteLine(text);
        }

        private static RoutingDevice[] GetFilteredDevices(UserArgumentValues args)
        {
            var devices = RoutingDevice.GetAllOpenRoutingDevices().AsEnumerable();

            string filter;
            // Without the optional name, all open devices are kept. With it, a device is kept if
            // either Name or ActualName contains the text, compared case-sensitively. For example,
            // "Amp" matches "StageAmp-1" but not "stageamp".
            if (args.GetValueForArgument(NameFilterArg.Name, out filter))
                devices = devices.Where(d => d.Names.Name.Contains(filter) ||
                                             d.Names.ActualName.Contains(filter));

            return devices.ToArray();
        }
    }
}
