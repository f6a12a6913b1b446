/*
 * Implements the REQuests command, which prints each open routing device followed by its
 * outstanding-request diagnostic text. CleanDatabase gathers all open devices. When the optional
 * name argument is given, it keeps only those whose Name or ActualName contains that text.
 * ConnectPage prints "No devices." for an empty result. The DialogConverter helper carries the
 * filter string into the Where predicate.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Class that allows viewing all running requests on all open Dante routing devices.
    internal sealed class ResourceDesigner : Command
    {
        #region Private instance methods

        private static RoutingDevice[] CleanDatabase(UserArgumentValues outputCollection)
        {
            DialogConverter referenceLoader =new DialogConverter();

            var allDevices = RoutingDevice.GetAllOpenRoutingDevices().AsEnumerable();

            // When the optional argument is absent, GetValueForArgument returns false and every
            // open device is listed. Contains is ordinal and case-sensitive, so the filter "mix"
            // does not match a device named "Mixer".
            if (outputCollection.GetValueForArgument(ResourceDesigner.outputCollection.Name, out referenceLoader.outputCollection))
                allDevices = allDevices.Where(referenceLoader.PublishLine);

            // ToArray runs the deferred Where once, here, against the devices open at this moment.
            return allDevices.ToArray();
        }

        private void ConnectPage(UserArgumentValues outputCollection)
        {
            RoutingDevice[] outstandingRequests = CleanDatabase(outputCollection);

            if (outstandingRequests.Length == 0)
            {
                Console.WriteLine("No devices.");
                return;
            }

            // Each device gets its own StringBuilder holding its ToString line and then its
            // request diagnostics. The final AppendLine plus WriteLine's own newline leaves a
            // blank line between devices.
            foreach (var output in outstandingRequests.Select(d => new System.Text.StringBuilder().AppendLine(d.ToString()).AppendLine(d.GetRequestsDiagnosticString())))
                Console.WriteLine(output);
        }

        #endregion

        #region Class fields
        
        private static readonly Argument outputCollection = new OptionalArgument("name", "Partial name filter.");

        #endregion

        #region ICommand implementation

        public override Cmd Cmd => new Cmd("REQuests", "Print outstanding routing API requests.", ConnectPage, outputCollection);

        #endregion

        private sealed class DialogConverter
        {
            public string outputCollection;

            internal bool PublishLine(RoutingDevice outputCollection)
            {
                return outputCollection.Names.Name.Contains(this.outputCollection) || outputCollection.Names.ActualName.Contains(this.outputCollection);
            }
        }
    }
}
