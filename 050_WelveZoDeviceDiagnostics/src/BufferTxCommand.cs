/*
 * Console command, exported through MEF, that starts or stops TX buffering on every RenraTroDevice
 * whose name equals the given name exactly. Both arguments are mandatory, and a failure to read
 * either one ends the command silently. Each matching device's TxBuffer is told to start or stop,
 * with this command instance passed in, and the bool it returns is reported on the console.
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
    internal sealed class BufferTxCommand : Command {
        private const string deviceArgument = "device";
        private const string stateArgument  = "state";

        public BufferTxCommand()  {
        }

        public override CmdBase BuildCmd {
            get => new Cmd("BUFFERTX",
                           "Configures TX buffering on PRIRORA ConMon devices.",
                           Execute,
                           new MandatoryArgument(deviceArgument,
                                                 "Exact name (case-sensitive) of the device to configure."),
                           new MandatoryArgument(stateArgument,
                                                 "Boolean state to be applied: true starts TX buffering; false stops buffering and causes all buffered data to be transmitted."));
        }

        private void Execute(UserArgumentValues values) {
            if (!values.GetValueForArgument(deviceArgument,
                                            out string? name)) {
                return;
            }

            if (!values.GetBoolValueForArgument(stateArgument,
                                                out bool state)) {
                return;
            }

            // Uses plain string equality, so case matters and fragments don't match. Several
            // devices with the same name are all selected and handled in turn.
            var devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>()
                                        .Where(device => device.Name == name)
                                        .ToArray();
            // No match prints an error and touches no buffer.
            if (devices.Length == 0) {
                Console.WriteLine($@"Failed to resolve ""{name}"" to a device.");
                return;
            }

            foreach (var device in devices) {
                var txBuffer = device.TxBuffer;
                // true calls StartBuffering and false calls StopBuffering, each with this command
                // instance as its argument. The returned bool only chooses the wording of the
                // message below.
                var success = state ? txBuffer.StartBuffering(this) : txBuffer.StopBuffering(this);
                Console.WriteLine($@"{(success ? "Successfully " : "Failed to ")} set TX buffering state to {state} for {device}.");
            }
        }
    }
}
