/*
 * Console command that lists the open routing devices, optionally narrowed by a partial name, and
 * prints each one's description followed by its outstanding request diagnostics.
 * GetMatchingDevices builds the list and DescribeRequests formats one entry per device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class RequestsCommand : Command
    {
        private static readonly Argument nameFilterArg = new OptionalArgument("name", "Partial name filter.");


        public override Cmd Cmd => new Cmd("REQuests", "Print outstanding routing API requests.",   Execute,               nameFilterArg);


        private void Execute(UserArgumentValues args)
        {
            RoutingDevice[] devices = GetMatchingDevices(args);

            if (devices.Length == 0)
            {
                Console.WriteLine("No devices.");
            }
            else
            {
                // Select is lazy, so each description is built only as the loop reaches it.
                IEnumerable<StringBuilder> descriptions = devices.Select(DescribeRequests);

                foreach (StringBuilder description in descriptions)
                {
                    Console.WriteLine(description);
                }
            }
        }


        private static RoutingDevice[] GetMatchingDevices(UserArgumentValues args)
        {
            NameFilter nameFilter = new NameFilter();
            IEnumerable<RoutingDevice> allDevices = RoutingDevice.GetAllOpenRoutingDevices().AsEnumerable();

            // The out parameter writes straight into the filter's Text field, so the filter is
            // applied only when a name was supplied; otherwise every open device is returned.
            if (args.GetValueForArgument(nameFilterArg.Name, out nameFilter.Text))
            {
                allDevices = allDevices.Where(nameFilter.Matches);
            }

            return allDevices.ToArray();
        }


        private static StringBuilder DescribeRequests(RoutingDevice device)
        {
            return new StringBuilder().AppendLine(device.ToString()).AppendLine(device.GetRequestsDiagnosticString());
        }


        private sealed class NameFilter
        {
            public string? Text;


            internal bool Matches(RoutingDevice device)
            {
                // A device matches when either its Name or its ActualName contains the text; for
                // example, the filter "Amp" matches a Name of "StageAmp1".
                return device.Names.Name.Contains(Text) || device.Names.ActualName.Contains(Text);
            }
        }
    }
}
