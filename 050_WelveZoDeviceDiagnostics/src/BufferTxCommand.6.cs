/*
 * Registers a console command that starts or stops TX buffering on devices whose name equals the
 * given name exactly and case-sensitively. Execute reads both mandatory arguments and returns
 * early if either cannot be read. It then filters the registry, calls StartBuffering or
 * StopBuffering on each match's TX buffer and prints whether each call succeeded.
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
    internal sealed class BufferTxCommand : Command
    {
        public override CmdInterp.CmdBase BuildCmd => new CmdInterp.Cmd(
            "BUFFERTX",
            "Configures TX buffering on PRIRORA ConMon devices.",
            Execute,
            new CmdInterp.MandatoryArgument(DeviceArgument, "Exact name (case-sensitive) of the device to configure."),
            new CmdInterp.MandatoryArgument(StateArgument, "Boolean state to be applied: true starts TX buffering; false stops buffering and causes all buffered data to be transmitted."));

        private void Execute(CmdInterp.UserArgumentValues arguments)
        {
            var filter = new ExactDeviceNameFilter();

            // The name is written straight into the filter's field, so once this read succeeds the
            // filter is ready for Matches without a further copy.
            if (!arguments.GetValueForArgument(DeviceArgument, out filter.DeviceName))
            {
                return;
            }

            if (!arguments.GetBoolValueForArgument(StateArgument, out bool state))
            {
                return;
            }

            var devices = DeviceRegistry.PublicInstance.AllDevices.Where(filter.Matches).ToArray();

            if (devices.Length == 0)
            {
                Console.WriteLine("Failed to resolve \"{0}\" to a device.", filter.DeviceName);
            }
            else
            {
                // More than one device can carry the same exact name, so each match is toggled and
                // reported on its own.
                foreach (RenraTroDevice device in devices)
                {
                    IBuffersTxComponentStates txBuffer = device.TxBuffer;
                    // The command instance is passed to both calls, so the same object is given
                    // whether buffering is started or stopped.
                    bool succeeded = state ? txBuffer.StartBuffering(this) : txBuffer.StopBuffering(this);

                    // The prefix chooses success or failure wording from the boolean returned by
                    // the buffering call, so each device gets its own outcome line.
                    Console.WriteLine("{0} set TX buffering state to {1} for {2}.",
                        succeeded ? "Successfully " : "Failed to ",
                        state,
                        device);
                }
            }
        }

        private sealed class ExactDeviceNameFilter
        {
            public string DeviceName;

            /// <summary>
            /// string.Equals on two strings is ordinal and case-sensitive, so "Pump1" does not
            /// match a device named "pump1".
            /// </summary>
            internal bool Matches(RenraTroDevice device) => string.Equals(device.Name, DeviceName);
        }

        const string DeviceArgument = "device";
        const string StateArgument = "state";
    }
}
