/*
 * Handles the REQuests console command. It lists the open routing devices, optionally narrowed by
 * a partial name, and prints each device followed by its outstanding-request diagnostic text.
 * GetFilteredDevices builds the list, and HandleCommand prints a single notice when the list is
 * empty.
 */
using System;
using System.Linq;
using System.Text;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class RequestsCommand : Command
    {
        public RequestsCommand() { }

        /// <summary>
        /// Optional, so the command also runs with no filter and then lists every open routing
        /// device.
        /// </summary>
        private static readonly Argument nameFilterArg = new OptionalArgument(
            "name", "Partial name filter.");

        public override Cmd Cmd
        {
            get
            {
                return
                    new Cmd(
                        "REQuests", "Print outstanding routing API requests.",
                        HandleCommand, nameFilterArg);
            }
        }

        private void HandleCommand(UserArgumentValues args)
        {
            var devices = GetFilteredDevices(args);

            if (devices.Length == 0)
            {
                Console.WriteLine("No devices.");
                return;
            }

            // Each device gets its own StringBuilder holding two lines, its ToString text and then
            // its request diagnostics.
            foreach (var sb in devices.Select(
                x =>
                    new StringBuilder().AppendLine(x.ToString())
                                       .AppendLine(x.GetRequestsDiagnosticString())))
            {
                Console.WriteLine(sb);
            }
        }

        private static RoutingDevice[] GetFilteredDevices(UserArgumentValues args)
        {
            var d1 = RoutingDevice.GetAllOpenRoutingDevices().AsEnumerable();

            string nameFilter;
            if (args.GetValueForArgument(nameFilterArg.Name, out nameFilter))
            {
                // This is a case-sensitive substring match on either Name or ActualName: the
                // filter "Amp" keeps a device named "Amp-2" even when its ActualName differs.
                d1 = d1.Where(
                    x => x.Names.Name.Contains(nameFilter) || x.Names.ActualName.Contains(nameFilter));
            }

            // The list is built once, so the Length check and the printing loop see the same
            // devices.
            return d1.ToArray();
        }
    }
}
