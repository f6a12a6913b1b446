/*
 * Implements REQuests, which prints each routing device and its outstanding-request diagnostics,
 * optionally narrowed by a partial name. DeploySelection chooses the devices, and EnableDeployment
 * prints one block per device, or "No devices." when none match.
 */
using System;
using System.Linq;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class SolutionEditor : Command
    {
        public SolutionEditor()
        {
            
        }

        private static RoutingDevice[] DeploySelection(UserArgumentValues args)
        {
            var filteredDeviceNames = RoutingDevice.All.AsEnumerable();
            string text;
            // The filter is a case-sensitive substring test against both the display name and the
            // actual name. So "mix" matches a device where either name contains "mix", but not one
            // that has only "Mix".
            if (args.GetValueForArgument(maskFilter.Name, out text))
                filteredDeviceNames = from deviceName in filteredDeviceNames where deviceName.Names.Name.Contains(text) || deviceName.Names.ActualName.Contains(text) select deviceName;

            return filteredDeviceNames.ToArray();
        }

        private static readonly Argument maskFilter = new OptionalArgument("name", "Partial name filter.");

        public override Cmd Cmd
        {
            get { return new Cmd("REQuests", "Print outstanding routing API requests.", EnableDeployment, maskFilter); }
        }

        private void EnableDeployment(UserArgumentValues args)
        {
            var devices = DeploySelection(args);
            if (devices.Length == 0)
            {
                Console.WriteLine("No devices.");
            }
            else
            {
                // Each block holds two lines, the device and its diagnostics string. WriteLine
                // adds one more newline after the final AppendLine, leaving a blank line between
                // blocks.
                foreach (var strBuilder in devices.Select(device => new StringBuilder()
                                                                    .AppendLine(device.ToString())
                                                                    .AppendLine(device.GetRequestsDiagnosticString())
                                                            )
                        )
                {
                    Console.WriteLine(strBuilder);
                }
            }
        }
    }
}
