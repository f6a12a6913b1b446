/*
 * Implements the AutoVALidate console command, which turns auto-validation on or off in the TX
 * buffer of registered devices. Execute reads an optional device name fragment and the mandatory
 * boolean state. It then picks devices from the registry by a case-insensitive substring match, or
 * takes every device when no fragment is given. Finally it calls SetAutoValidateDevice on each
 * chosen device and echoes the new state.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class AutoValidateCommand : Command
    {
        /// <summary>
        /// Holds the fragment so Matches can be passed to Where as a method group; the fragment
        /// must already be lowercase, because Matches lowers only the device name.
        /// </summary>
        private sealed class DeviceNameFilter
        {
            public string nameFragment;

            internal bool Matches(RenraTroDevice device)
            {
                // Example: fragment "pump" matches "MainPump", since "mainpump" contains "pump".
                return device.Name.ToLower().Contains(this.nameFragment);
            }

        }


        private const string DeviceArgument = "device";
        private const string StateArgument = "state";

        public override PRIRORA.CmdInterp.CmdBase BuildCmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd(
                    "AutoVALidate",
                    "Auto Validate PRIRORA ConMon devices after sending buffered messages.",
                    Execute,

                    new MandatoryArgument(
	                    StateArgument,
                        "Boolean state to be applied: true starts auto-validation; false stops auto-validation."
                        ),
                    new OptionalArgument(
                        DeviceArgument,
                        "Part name (case-insensitive) of the device to configure. (Otherwise applied to ALL devices)"
                        )
                    );
            }
        }

        private void Execute(UserArgumentValues arguments)
        {
            DeviceNameFilter filter = new DeviceNameFilter();

            string deviceName = null;

            // Null marks "no filter", which selects the all-devices branch below.
            filter.nameFragment = null;
            if (arguments.ArgumentIsPresent(DeviceArgument)
                && arguments.GetValueForArgument(DeviceArgument, out deviceName))
            {
                // Lowered once here so Matches can compare it against each lowered device name.
                filter.nameFragment = deviceName.ToLower();
            }

            bool state;
            // A missing or unreadable state ends the command before any device is touched.
            if (!arguments.GetBoolValueForArgment(StateArgument, out state))
                return;

            RenraTroDevice[] devices;
            if (filter.nameFragment != null)
            {
                devices = DeviceRegistry.PublicInstance.AllDevices.Where(filter.Matches).ToArray();

                // Only a given fragment can produce this failure; with no fragment, an empty
                // registry just loops zero times and prints nothing.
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
    }
}
