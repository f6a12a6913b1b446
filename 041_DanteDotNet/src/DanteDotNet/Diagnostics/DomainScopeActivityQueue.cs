/*
 * Implements the REQuests diagnostic command, which prints the outstanding routing API requests of
 * every open routing device, optionally narrowed to devices whose names contain a given string.
 * Execute asks GetMatchingDevices for the device list, then writes each device's ToString text
 * followed by its requests diagnostic string. The optional name argument is held in one static
 * field, so the command definition and the lookup in GetMatchingDevices read the same argument
 * name.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class DomainScopeActivityQueue : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        private static readonly Argument nameFilterArgument = new OptionalArgument("name", "Partial name filter.");

        #region IDiagnosticCommand Members
        public override Cmd Cmd =>
            new Cmd("REQuests", "Print outstanding routing API requests.", Execute, new[] {nameFilterArgument});
        #endregion

        private void Execute(UserArgumentValues args)
        {
            RoutingDevice[] foundDevices = GetMatchingDevices(args);
            // An empty result, whether from no open devices or from no name match, prints a single
            // notice instead of blank output.
            if (foundDevices.Length == 0)
            {
                Console.WriteLine("No devices.");
                return;
            }
            foreach (StringBuilder currentDeviceString
                in
                foundDevices.Select(
                    router => new StringBuilder().AppendLine(router.ToString()).
                        AppendLine(router.GetRequestsDiagnosticString())
                ))
            {
                Console.WriteLine(currentDeviceString);
            }
        }

        private static RoutingDevice[] GetMatchingDevices(UserArgumentValues args)
        {
            var nameFilter = new NameFilter();

            var q = RoutingDevice.GetAllOpenRoutingDevices().AsEnumerable();
            // The parsed value is written straight into the filter's field, so Matches sees it;
            // without the argument every open device is returned.
            if (args.GetValueForArgument(nameFilterArgument.Name, out nameFilter.name))
                q = q.Where(nameFilter.Matches);
            return q.ToArray();
        }

        private sealed class NameFilter
        {
            public string name;

            /// <summary>
            /// A device matches on either its display name or its actual name, using case-sensitive
            /// substring search; for example, the filter "Mix" matches a device named "Mixer-1".
            /// </summary>
            internal bool Matches(RoutingDevice device) =>
                device.Names.Name.Contains(this.name) ||
                device.Names.ActualName.Contains(this.name);
        }
    }
}
