/*
 * Registers a console command, exported through MEF as a Command, that turns auto-validation on or
 * off in the TX buffer of registry devices. Execute reads an optional device name fragment and a
 * mandatory boolean state. It then picks either the devices whose lowercased name contains the
 * fragment or every device, calls SetAutoValidateDevice on each one's TX buffer and prints one
 * line per device.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using CmdInterp = PRIRORA.CmdInterp;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class AutoValidateCommand : Command
    {
        public override CmdInterp.CmdBase BuildCmd => new CmdInterp.Cmd(
            "AutoVALidate",
            "Auto Validate PRIRORA ConMon devices after sending buffered messages.",
            Execute,
            new CmdInterp.MandatoryArgument(StateArgument, "Boolean state to be applied: true starts auto-validation; false stops auto-validation."),
            new CmdInterp.OptionalArgument(DeviceArgument, "Part name (case-insensitive) of the device to configure. (Otherwise applied to ALL devices)"));

        private void Execute(CmdInterp.UserArgumentValues arguments)
        {
            var filter = new DeviceNameFilter();
            string deviceName = null;
            if (arguments.ArgumentIsPresent(DeviceArgument) &&
                arguments.GetValueForArgument(DeviceArgument, out deviceName))
            {
                // Lowercasing the fragment here pairs with Matches, which lowercases the device
                // name, so matching ignores case; for example "Pump" becomes "pump" and matches a
                // device named "MainPUMP1".
                filter.NameFragment = deviceName.ToLower();
            }

            // The state is read after the filter is prepared, and a state that cannot be read
            // returns before any device is touched.
            if (!arguments.GetBoolValueForArgument(StateArgument, out bool state))
            {
                return;
            }

            RenraTroDevice[] devices;

            // NameFragment stays null unless the device argument was read, so null here means
            // every registered device is selected.
            if (filter.NameFragment != null)
            {
                devices = DeviceRegistry.PublicInstance.AllDevices.Where(filter.Matches).ToArray();

                // Only the filtered path reports an empty match; with no fragment an empty
                // registry simply prints nothing.
                if (devices.Length == 0)
                {
                    Console.WriteLine("Failed to resolve \"{0}\" to a device.", deviceName);
                    return;
                }
            }
            else
            {
                devices = DeviceRegistry.PublicInstance.AllDevices.ToArray();
            }

            foreach (RenraTroDevice device in devices)
            {
                device.TxBuffer.SetAutoValidateDevice(state);
                Console.WriteLine("Set Auto Validation state to {0} for {1}.", state, device);
            }
        }

        private sealed class DeviceNameFilter
        {
            public string NameFragment;

            /// <summary>
            /// Relies on NameFragment being already lowercase and non-null, which holds because it
            /// is only used after the fragment was set.
            /// </summary>
            internal bool Matches(RenraTroDevice device) => device.Name.ToLower().Contains(NameFragment);
        }

        const string DeviceArgument = "device";
        const string StateArgument = "state";
    }
}
