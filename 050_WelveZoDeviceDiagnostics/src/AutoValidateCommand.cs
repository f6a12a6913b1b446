/*
 * Console command, exported through MEF as a Command, that turns automatic validation on or off
 * for the TX buffers of RenraTroDevice instances in the device registry. It reads a mandatory
 * boolean state and an optional name fragment. It picks either the devices whose lowercased name
 * contains that fragment or every RenraTroDevice. It then calls SetAutoValidateDevice on each
 * chosen device's TxBuffer and prints one line per device.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;


namespace WelveZo.Device.Diagnostics {
    [Export(typeof(Command))]
    // ReSharper disable once UnusedMember.Global
    internal sealed class AutoValidateCommand : Command {
        private const string deviceArgument = @"device";
        private const string stateArgument  = @"state";

        public AutoValidateCommand()
            : base() {
            
        }

        public override CmdBase BuildCmd {
            get => new Cmd(@"AutoVALidate",
                           @"Auto Validate PRIRORA ConMon devices after sending buffered messages.",
                           Execute,
                           new MandatoryArgument(stateArgument,
                                                 @"Boolean state to be applied: true starts auto-validation; false stops auto-validation."),
                           new OptionalArgument(deviceArgument,
                                                @"Part name (case-insensitive) of the device to configure. (Otherwise applied to ALL devices)")
                          );
        }

        /// <summary>
        /// Reads both arguments, resolves the target devices and applies the state to each one,
        /// printing a line per device.
        /// </summary>
        private void Execute(UserArgumentValues values) {
            string? deviceFilter = null;
            string? deviceName   = null;

            // ArgumentIsPresent is checked first. If the device argument is present but its value
            // can't be read, deviceFilter stays null and the command goes on to the all-devices
            // branch.
            if ((values.ArgumentIsPresent(deviceArgument)) &&
                   (values.GetValueForArgument(deviceArgument,
                                               out deviceName))) {
                // The fragment is lowercased here and each name is lowercased in the query, so
                // matching ignores case; for example "amp" matches "MainAmp1".
                deviceFilter = deviceName.ToLower();
            }

            // A missing or unparsable state ends the command before any device is selected or
            // changed.
            if (!values.GetBoolValueForArgument(stateArgument,
                                                out bool state)) {
                return;
            }

            RenraTroDevice[] selectedDevices;
            // With a filter, zero matches prints an error and changes nothing; without one, every
            // RenraTroDevice is set, and an empty registry simply prints nothing.
            if (deviceFilter is { } devName) {
                selectedDevices = DeviceRegistry.Instance.AllDevices
                                                .OfType<RenraTroDevice>()
                                                .Where(device => device.Name.ToLower().Contains(devName))
                                                .ToArray();
                if (selectedDevices.Length == 0) {
                    Console.WriteLine(@"Failed to resolve ""{0}"" to a device.", deviceName);
                    return;
                }
            } else {
                selectedDevices = DeviceRegistry.Instance.AllDevices
                                                .OfType<RenraTroDevice>()
                                                .ToArray();
            }

            // Each device gets the same state on its own TxBuffer; a device that already has that
            // state is still set again and reported.
            foreach (var device in selectedDevices) {
                device.TxBuffer.SetAutoValidateDevice(state);
                Console.WriteLine(@"Set Auto Validation state to {0} for {1}.", state, device);
            }
        }
    }
}
