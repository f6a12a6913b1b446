/*
 * Implements the console "Devices" command: the Cmd property defines an optional name argument
 * plus device-ID, all, verbose and invalidated switches, all bound to ListDevices. When run,
 * ListDevices takes either the valid or the invalidated device set from the browser, stacks name,
 * device-ID and Dante-enabled filters on it, and hands the resulting array and the verbose flag to
 * DevicesPrinter.
 */
using SolteRen.Browsing;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Command to list Dante devices
    /// </summary>
    internal class DevicesCommand : Command
    {
        /// <summary>
        /// These keys are used both to declare the arguments in Cmd and to look them up in
        /// ListDevices, so a key changed in only one place makes that lookup find nothing.
        /// </summary>
        private const string nameArgument = "name";
        private const string deviceIdArgument = "deviceId";
        private const string allArgument = "all";
        private const string verboseArgument = "verbose";
        private const string invalidatedArgument = "invalidated";

        public DevicesCommand()
        {
        }

        /// <summary>
        /// Command component of this class
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                // A new Cmd instance is built on every access of this property.
                return new Cmd(
                    "Devices",
                    "Print information about devices discovered on the Dante network",
                    ListDevices,
                    new OptionalArgument(nameArgument, "Partial or whole device name to filter by (case insensitive)."),
                    new SwitchValueArgument('d', deviceIdArgument, "Partial or whole device ID to filter by (case insensitive on hex characters)."),
                    new SwitchArgument('a', allArgument, "All devices (not just Dante-enabled)."),
                    new SwitchArgument('v', verboseArgument, "Display verbose information about devices."),
                    new SwitchArgument('i', invalidatedArgument, "Invalidated devices, i.e. once valid but since reported missing by the browser.")
                );
            }
        }

        /// <summary>
        /// Once command has been triggered, handler to print
        /// the discovered Dante devices matching the given filters
        /// </summary>
        /// <param name="argumentCollection">Parsed command-line arguments</param>
        private void ListDevices(UserArgumentValues argumentCollection)
        {
            IEnumerable<SolteRen.Browsing.Device> deviceCollection;
            // The invalidated switch swaps the source set instead of adding a filter, so valid and
            // invalidated devices are never listed together.
            if (argumentCollection.ArgumentIsPresent(invalidatedArgument))
            {
                Console.WriteLine("Filtering by invalidation status.");
                deviceCollection = SolteRen.Browsing.Browser.GetAllInvalidatedDevices();
            }
            else
            {
                deviceCollection = SolteRen.Browsing.Browser.GetAllValidDevices();
            }

            string filterByName;
            if (argumentCollection.GetValueForArgument(nameArgument, out filterByName))
            {
                // Lowercasing both the filter and each name makes the match case-insensitive; for
                // example, "Amp" matches a device named "Stage-AMP-2".
                var lowerNameFilter = filterByName.ToLower();
                Console.WriteLine("Filtering by device name \"{0}\".", lowerNameFilter);

                // Where is deferred, so the filters accumulate and run only when ToArray is
                // called.
                deviceCollection = deviceCollection.Where(d => d.Name.ToLower().Contains(lowerNameFilter));
            }

            string filterByDeviceId;
            if (argumentCollection.GetValueForArgument(deviceIdArgument, out filterByDeviceId))
            {
                var lowerIdFilter = filterByDeviceId.ToLower();
                Console.WriteLine("Filtering by partial device ID \"{0}\".", lowerIdFilter);

                deviceCollection = deviceCollection.Where(d =>
                {
                    // Whenever an ID filter is given, devices with a null ID are dropped.
                    var deviceId = d.SafelyGetDeviceId();
                    return deviceId != null && deviceId.ToString().ToLower().Contains(lowerIdFilter);
                });
            }

            // Without -a, devices that are not Dante-enabled are removed after the name and ID
            // filters.
            if (!argumentCollection.ArgumentIsPresent(allArgument))
            {
                deviceCollection = deviceCollection.Where(d => d.IsDanteEnabled);
            }

            var verboseInformation = argumentCollection.ArgumentIsPresent(verboseArgument);
            // ToArray runs the whole filter chain once, giving an empty array if nothing matches.
            DevicesPrinter.PrintDevices(deviceCollection.ToArray(), verboseInformation);
        }
    }
}
