/*
 * Exports a console command that turns auto-validation of buffered transmit data on or off for
 * devices from the injected lookup. Execute reads the optional name fragment into a
 * DeviceNameFilter and then the mandatory boolean state. It then selects either the matching
 * devices or all of them, calls SetAutoValidateDevice on each device's TxBuffer, and prints one
 * line per device.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class AutoValidateCommand : Command
    {
        private const string DeviceArgument = "device";
        private const string StateArgument = "state";

        [Import]
        public ILooksUpDevices DevicesLookup { get; private set; }

        public AutoValidateCommand() {}

        public override CmdBase BuildCmd => new Cmd(
            "AutoVALidate",
            "Auto Validate PRIRORA ConMon devices after sending buffered messages.",
            Execute,
            new MandatoryArgument(StateArgument, "Boolean state to be applied: true starts auto-validation; false stops auto-validation."),
            new OptionalArgument(DeviceArgument, "Part name (case-insensitive) of the device to configure. (Otherwise applied to ALL devices)")
            );

        private void Execute(UserArgumentValues arguments)
        {
            var filter = new DeviceNameFilter(); string passed = null;
            filter.nameFragment = null;

            if (arguments.ArgumentIsPresent(DeviceArgument))
            {
                // If the argument is present but its value can't be read, the fragment stays null
                // and the command falls through to the all-devices branch.
                if (arguments.GetValueForArgument(DeviceArgument, out passed))
                    filter.nameFragment = passed.ToLower();
            }

            // The state is read after the filter, so a missing or unreadable state ends the
            // command before any device is touched.
            if (!arguments.GetBoolValueForArgment(StateArgument, out bool state))
            {
                return;
            }

            RenraTroDevice[] devices;
            if (filter.nameFragment != null)
            {
                devices = DevicesLookup.AllDevices.Where(filter.Matches).ToArray();

                if (devices.Length == 0)
                {
                    // Reports the fragment as typed, not its lowered form.
                    System.Console.WriteLine(@"Failed to resolve ""{0}"" to a device.", passed);
                    return;
                }
            }
            else
            {
                devices = DevicesLookup.AllDevices.ToArray();
            }

            foreach (var device in devices)
            {
                device.TxBuffer.SetAutoValidateDevice(state);
                System.Console.WriteLine(@"Set Auto Validation state to {0} for {1}.", state, device);
            }
        }

        private sealed class DeviceNameFilter
        {
            public string nameFragment;

            public DeviceNameFilter()
            {
            }

            /// <summary>
            /// Expects nameFragment to be non-null; Execute only calls this when a fragment was
            /// set.
            /// </summary>
            internal bool Matches(RenraTroDevice device)
            {
                return device.Name.ToLower().Contains(this.nameFragment);
            }
        }
    }
}
