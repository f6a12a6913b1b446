/*
 * Console command, exported through MEF, that lists the RenraTroDevice instances from the device
 * registry, optionally narrowed by a case-insensitive name fragment. Without the components switch
 * it prints naturally sorted device summaries through DevicesPrinter. With that switch,
 * PrintComponents walks each device's component lookup. It narrows the components by channel, by a
 * parameter-id fragment and by three state switches, then prints a table per device through
 * DeviceComponentsPrinter. The channel and state switches affect only the component path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.UtilsLib;


namespace WelveZo.Device.Diagnostics {
    [Export(typeof(Command))]
    // ReSharper disable once UnusedMember.Global
    internal sealed class DevicesCommand : Command {
        /// <summary>
        /// These names serve both to declare the arguments in BuildCmd and to read their values
        /// later, so each pair must stay identical.
        /// </summary>
        private const string deviceNameArgument       = @"device name";
        private const string channelArgument          = @"number";
        private const string offlinePendingSwitch     = @"offline pending";
        private const string contractuallyValidSwitch = @"contractually valid";
        private const string unsyncedSwitch           = @"unsync'd";
        private const string verboseSwitch            = @"verbose";
        private const string componentsSwitch         = @"components";
        /// <summary>
        /// When the components value equals this pattern, PrintComponents skips the parameter-id
        /// filter and keeps every component.
        /// </summary>
        private const string allComponentsPattern     = @"*";

        public DevicesCommand()
            : base() {

        }

        public override CmdBase BuildCmd {
            get => new Cmd(@"Devices",
                           @"Print information about all known devices that implement PRIRORA ConMon Protocol.",
                           Execute,
                           new OptionalArgument(deviceNameArgument,
                                                @"Optional device name fragment to filter results by (case insensitive)."),
                           new OptionalArgument(channelArgument,
                                                @"Optional channel number/index to filter by."),
                           new SwitchValueArgument('c',
                                                   componentsSwitch,
                                                   @"Print information about components of devices rather than devices themselves by specifying a component ID fragment; use {0} to print all components.",
                                                   allComponentsPattern),
                           new SwitchArgument('o',
                                              offlinePendingSwitch,
                                              @"Filters by device components that have offline pending states."),
                           new SwitchArgument('t',
                                              contractuallyValidSwitch,
                                              @"Filters by device components that are included in the resolved contract."),
                           new SwitchArgument('u',
                                              unsyncedSwitch,
                                              @"Filters by device components for which the state is not sync'd."),
                           new SwitchArgument('v',
                                              verboseSwitch,
                                              @"Print verbose information instead of summaries.")
                          );
        }

        private void Execute(UserArgumentValues values) {
            // AsEnumerable keeps the sequence typed as IEnumerable, so the optional name filter
            // below can replace it.
            var devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>()
                                        .AsEnumerable();

            // Lowercasing both sides makes the match a case-insensitive substring test. ToArray
            // runs the filter once, so later passes reuse the result.
            if (values.GetValueForArgument(deviceNameArgument,
                                           out string? deviceName)) {
                devices = devices.Where(device => device.Name.ToLower().Contains(deviceName.ToLower()))
                                 .ToArray();
            }

            // The components switch takes precedence: once its value is read, the device summary
            // is not printed at all.
            if (values.GetValueForArgument(componentsSwitch,
                                           out string? filterPattern)) {
                PrintComponents(devices,
                                values,
                                filterPattern);
                return;
            }

            // Natural ordering compares embedded numbers by value, so a name such as "Dev2" sorts
            // before "Dev10".
            DevicesPrinter.Print(devices.OrderBy(device => device.Name,
                                                 NaturalSortComparer.Ascending),
                                 values.ArgumentIsPresent(verboseSwitch));
        }

        /// <summary>
        /// Prints component tables for each device in the order given. A component must pass every
        /// requested filter to appear.
        /// </summary>
        private static void PrintComponents(IEnumerable<RenraTroDevice> devices,
                                            UserArgumentValues           values,
                                            string                       componentPattern) {
            var v = values.ArgumentIsPresent(verboseSwitch);

            // The channel filter applies only when the argument parses as an Int32; otherwise
            // every channel is kept.
            var filterByChannel = values.GetInt32ValueForArgument(channelArgument,
                                                                  out int channel);
            var offlinePendingOnly     = values.ArgumentIsPresent(offlinePendingSwitch);
            var contractuallyValidOnly = values.ArgumentIsPresent(contractuallyValidSwitch);
            var unsyncedOnly           = values.ArgumentIsPresent(unsyncedSwitch);

            foreach (var device in devices) {
                string deviceName = device.Name;
                var componentLookup = device.ComponentLookup.ComponentsById;

                // Filtering happens on the lookup's keys, so the channel tested is the key's
                // Channel.
                var components = filterByChannel
                                    ? (componentLookup.Where(entry => entry.Key.Channel == channel)
                                                      .Select(entry => entry.Value))
                                    : componentLookup.Values;
                var subjects = components.ToArray();
                // Matches the fragment against the lowercased ParameterId name; for example "sta"
                // keeps any parameter whose name contains "Sta" in any case.
                if (componentPattern != allComponentsPattern) {
                    subjects = subjects
                              .Where(component => component.Id.ParameterId.ToString().ToLower().Contains(componentPattern.ToLower()))
                              .ToArray();
                }

                // A device left empty by the channel or parameter-id filter gets a message. One
                // emptied only by the state switches below is skipped without output.
                if (subjects.Length == 0) {
                    Console.WriteLine("Device \"{0}\" has no components as specified.\n",
                                      deviceName);
                    continue;
                }

                // A switch that is off makes its Where keep everything, so the switches that are
                // on combine as AND; for example -o -u keeps only components that are both
                // offline-pending and unsynchronised.
                var filteredComponents = subjects
                                        .Where(component => !offlinePendingOnly || component.HasOfflineRequestedState)
                                        .Where(component => !contractuallyValidOnly || component.IsContractuallyValid)
                                        .Where(component => !unsyncedOnly || !component.StateIsSynchronised)
                                        .ToArray();
                if (filteredComponents.Length == 0) {
                    continue;
                }

                // A null device Context is printed as "no context".
                Console.WriteLine("Components of {0} ({1}):\n",
                                  deviceName,
                                  device.Context ?? "no context");
                DeviceComponentsPrinter.Print(filteredComponents,
                                              v);
            }
        }
    }
}
