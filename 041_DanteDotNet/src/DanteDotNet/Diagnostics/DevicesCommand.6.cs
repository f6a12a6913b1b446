/*
 * Builds the Devices console command, which lists the devices the browser knows about, narrowed by
 * optional name, device ID, Dante-enabled and invalidation filters. The Cmd property declares one
 * optional name argument and four switches. The PrintDevices callback reads them back by the same
 * string keys and starts from either the valid or the invalidated device sequence. It then chains
 * lazy Where filters onto that sequence, so a device must pass every filter given, and
 * materialises the result once with ToArray before handing it to DevicesPrinter with the verbose
 * flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SolteRen;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using Browsing = PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command to print discovered devices.
    /// </summary>
    internal class DevicesCommand : Browsing.Command
    {
        /// <summary>
        /// These keys are used both to declare the arguments in Cmd and to look them up in
        /// PrintDevices, so renaming one in only one place makes the lookup miss.
        /// </summary>
        private const string DeviceName = "name";
        private const string DeviceId = "deviceId";
        private const string AllDevices = "all";
        private const string Verbose = "verbose";
        private const string Invalidated = "invalidated";

        /// <summary>
        /// Constructor.
        /// </summary>
        public DevicesCommand()
        {
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                // A new Cmd object is built on every read of this property.
                return new Cmd("Devices",
                                       "Print information about devices discovered on the Dante network",
                                       PrintDevices,
                                       new OptionalArgument(DeviceName,
                                                    "Partial or whole device name to filter by (case insensitive)."),
                                       new SwitchValueArgument('d',
                                                    DeviceId,
                                                    "Partial or whole device ID to filter by (case insensitive on hex characters)."),
                                       new SwitchArgument('a',
                                                    AllDevices,
                                                    "All devices (not just Dante-enabled)."),
                                       new SwitchArgument('v',
                                                    Verbose,
                                                    "Display verbose information about devices."),
                                       new SwitchArgument('i',
                                                    Invalidated,
                                                    "Invalidated devices, i.e. once valid but since reported missing by the browser."));
            }
        }

        /// <summary>
        /// The Cmd callback
        /// </summary>
        /// <param name="args">The command arguments.</param>
        private void PrintDevices(UserArgumentValues args)
        {
            // Get all devices.
            PRIRORA.DanteDotNet.Browsing.Browser browser = BrowserProvider.Instance.Browser;
            IEnumerable<Device> devices;
            // The invalidated switch chooses the starting set instead of adding to it, so valid
            // and invalidated devices are never listed together.
            if (args.ArgumentIsPresent(Invalidated))
            {
                // All invalidated.
                Console.WriteLine("Filtering by invalidation status.");
                devices = browser.AllInvalidatedDevices;
            }
            else
            {
                // All valid.
                devices = browser.AllValidDevices;
            }
            string deviceName;
            // The name filter applies only when a name was supplied; without it, every device in
            // the chosen set passes this step.
            if (args.GetValueForArgument(DeviceName,
                                         out deviceName))
            {
                // Both sides are lowered so the substring match ignores case: "Ab" becomes "ab"
                // and matches a device named "Lab-Mixer".
                string deviceNameLower = deviceName.ToLower();
                Console.WriteLine("Filtering by device name \"{0}\".",
                                  deviceNameLower);
                // Filter with partial or whole match, case insensitive.
                devices = devices.Where(i => i.Name.ToLower().Contains(deviceNameLower));
            }
            string deviceId;
            if (args.GetValueForArgument(DeviceId,
                                         out deviceId))
            {
                // Lowering the input only affects hex letters in practice, since the device ID is
                // also compared in its lowered ToString form.
                string deviceIdLower = deviceId.ToLower();
                Console.WriteLine("Filtering by partial device ID \"{0}\".",
                                  deviceIdLower);
                // Filter with partial or whole match, case insensitive for hex characters.
                devices =
                    devices.Where(
                        i =>
                            (i.SafelyGetDeviceId() != null) &&
                            (i.SafelyGetDeviceId().ToString().ToLower().Contains(deviceIdLower)));
            }
            // By default only Dante-enabled devices are kept, and the -a switch removes this
            // filter.
            if (!args.ArgumentIsPresent(AllDevices))
            {
                // Only Dante-enabled devices.
                devices = devices.Where(i => i.IsDanteEnabled);
            }
            // The Where filters above run only here, when ToArray enumerates the sequence once for
            // the printer.
            bool verbose = args.ArgumentIsPresent(Verbose);
            // Print them.
            Browsing.DevicesPrinter.PrintDevices(devices.ToArray(), verbose);
        }
    }
}
