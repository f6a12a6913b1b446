/*
 * Registers the Devices console command, exported through MEF as a Command, which prints PRIRORA
 * ConMon devices or their components. Execute narrows the registry's devices by an optional
 * case-insensitive name fragment, then takes one of two paths. Without the components argument, it
 * hands the devices, ordered by name, to DevicesPrinter. With that argument, PrintComponents walks
 * each device's component lookup, applies the channel, parameter-ID and state filters, and calls
 * DeviceComponentsPrinter. The number and state switches are read only on the component path,
 * while verbose applies to both.
 */
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.Diagnostics;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using DeviceRegistry = PRIRORA.DanteDotNet.ConMon.DeviceRegistry;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;
using System;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class DevicesCommand : PRIRORA.WelveZo.Diagnostics.Command
    {
        private const string DeviceNameArgument = "device name";
        private const string NumberArgument = "number";
        private const string OfflinePendingArgument = "offline pending";
        private const string ContractuallyValidArgument = "contractually valid";
        private const string UnsyncedArgument = "unsync'd";
        private const string VerboseArgument = "verbose";
        private const string ComponentsArgument = "components";
        /// <summary>
        /// Sentinel value for the components argument meaning no parameter-ID filter: passing *
        /// lists every component of each selected device.
        /// </summary>
        private const string AllComponents = "*";

        public DevicesCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("Devices", "Print information about all known devices that implement PRIRORA ConMon Protocol.", Execute,
                    new OptionalArgument(
                        DevicesCommand.DeviceNameArgument, "Optional device name fragment to filter results by (case insensitive)."),
                    new OptionalArgument(
                        DevicesCommand.NumberArgument, "Optional channel number/index to filter by."),
                    new SwitchValueArgument(
                        'c', DevicesCommand.ComponentsArgument,
                        "Print information about components of devices rather than devices themselves by specifying a component ID fragment; use {0} to print all components.", AllComponents),
                    new SwitchArgument(
                        'o', DevicesCommand.OfflinePendingArgument, "Filters by device components that have offline pending states."),
                    new SwitchArgument(
                        't', DevicesCommand.ContractuallyValidArgument, "Filters by device components that are included in the resolved contract."),
                    new SwitchArgument(
                        'u', DevicesCommand.UnsyncedArgument, "Filters by device components for which the state is not sync'd."),
                    new SwitchArgument(
                        'v', DevicesCommand.VerboseArgument, "Print verbose information instead of summaries.")
                    );
            }
        }

        private void Execute(UserArgumentValues args)
        {
            string nameFilter;
            IEnumerable<RenraTroDevice> renraTroDevices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().AsEnumerable();
            // ToArray runs the name filter once here, so the later ordering or component loop
            // works on a fixed snapshot of matching devices.
            if (args.GetValueForArgument(DevicesCommand.DeviceNameArgument, out nameFilter))
                renraTroDevices = renraTroDevices.Where(d => d.Name.ToLower().Contains(nameFilter.ToLower())).ToArray();

            string componentFilter;
            if (args.GetValueForArgument(DevicesCommand.ComponentsArgument, out componentFilter))
            {
                DevicesCommand.PrintComponents(renraTroDevices, args, componentFilter);
            }
            else
            {
                bool verbose = args.ArgumentIsPresent(DevicesCommand.VerboseArgument);
                // Only this path sorts by name; PrintComponents walks devices in the order the
                // registry yields them.
                DevicesPrinter.Print(renraTroDevices.OrderBy(d => d.Name, NaturalSortComparer.Ascending), verbose);
            }
        }

        private static void PrintComponents(IEnumerable<RenraTroDevice> devices, UserArgumentValues args, string componentFilter)
        {
            int channel;
            bool verbose = args.ArgumentIsPresent(DevicesCommand.VerboseArgument);
            // filterByChannel is false when the number is absent or does not parse as an Int32,
            // and then every channel is kept.
            bool filterByChannel = args.GetInt32ValueForArgument(DevicesCommand.NumberArgument, out channel);
            bool offlinePending = args.ArgumentIsPresent(DevicesCommand.OfflinePendingArgument);
            bool contractuallyValid = args.ArgumentIsPresent(DevicesCommand.ContractuallyValidArgument);
            bool unsynced = args.ArgumentIsPresent(DevicesCommand.UnsyncedArgument);
            foreach (RenraTroDevice renraTroDevice in devices)
            {
                string deviceName = renraTroDevice.Name;
                Dictionary<ComponentId, RenraTroDeviceComponent> componentsById = renraTroDevice.ComponentLookup.ComponentsById;
                IEnumerable<RenraTroDeviceComponent> candidates;
                if (!filterByChannel)
                {
                    candidates = componentsById.Values;
                }
                else
                {
                    // The key's channel is cast to long before it is compared with the parsed int;
                    // for example, number 3 keeps only components whose ComponentId has Channel 3.
                    candidates = componentsById.Where(c => (long)c.Key.Channel == channel).Select(c => c.Value);
                }
                RenraTroDeviceComponent[] components = candidates.ToArray();
                // Parameter-ID matching is a case-insensitive substring test on the string form of
                // ParameterId; the * sentinel skips it.
                if (componentFilter != AllComponents)
                    components = components.Where(c => c.Id.ParameterId.ToString().ToLower().Contains(componentFilter.ToLower())).ToArray();
                // This message is printed when channel or parameter-ID filtering leaves nothing,
                // but not when only the state switches empty the list.
                if (components.Length == 0)
                {
                    Console.WriteLine("Device \"{0}\" has no components as specified.\n", deviceName);
                }
                else
                {
                    // Each Where passes everything when its switch is absent, so the switches that
                    // are present combine as AND. For example, offline pending together with
                    // unsync'd keeps only components that have an offline requested state and are
                    // not synchronised. An empty result prints nothing for that device.
                    RenraTroDeviceComponent[] filtered = components.Where(c => !offlinePending || c.HasOfflineRequestedState).Where(c => !contractuallyValid || c.IsContractuallyValid).Where(c => !unsynced || !c.StateIsSynchronised).ToArray();
                    if (filtered.Length != 0)
                    {
                        // A null Context is shown as "no context"; the object casts let the ??
                        // operator choose between the two different types.
                        Console.WriteLine("Components of {0} ({1}):\n", deviceName, (object)renraTroDevice.Context ?? (object)"no context");
                        DeviceComponentsPrinter.Print(filtered, verbose);
                    }
                }
            }
        }
    }
}
