/*
 * Implements the BUFFERTX console command, which starts or stops TX buffering on devices whose
 * name equals the given one exactly. Both arguments are mandatory, and Execute returns quietly if
 * either can't be read. It resolves the name against the registry and, for each match, calls
 * StartBuffering or StopBuffering on the device's TxBuffer, printing whether each call succeeded.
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
    internal sealed class BufferTxCommand : Command
    {
        private sealed class DeviceNameFilter
        {
            public string deviceName;

            internal bool Matches(RenraTroDevice device)
            {
                // string.Equals is ordinal and case-sensitive, so "Pump1" does not match "pump1";
                // several devices sharing the exact name are all selected.
                return string.Equals(device.Name, this.deviceName);
            }

        }


        private const string DeviceArgument = "device";
        private const string StateArgument = "state";

        public override PRIRORA.CmdInterp.CmdBase BuildCmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd(
                    "BUFFERTX",
                    "Configures TX buffering on PRIRORA ConMon devices.",
                    Execute,

                    new MandatoryArgument(
                        DeviceArgument,
                        "Exact name (case-sensitive) of the device to configure."
                        ),
                    new MandatoryArgument(
                        StateArgument,
                        "Boolean state to be applied: true starts TX buffering; false stops buffering and causes all buffered data to be transmitted."
                        )
                    );
            }
        }

        private void Execute(UserArgumentValues arguments)
        {
            DeviceNameFilter filter = new DeviceNameFilter();

            // The name is written straight into the filter field through out, so the filter is
            // ready before Where runs.
            if (!arguments.GetValueForArgument(DeviceArgument, out filter.deviceName))
                return;

            bool state;
            if (!arguments.GetBoolValueForArgment(StateArgument, out state))
                return;

            RenraTroDevice[] devices = DeviceRegistry.PublicInstance.AllDevices.Where(filter.Matches).ToArray();
            // An unmatched name stops here, so no device's buffering changes.
            if (devices.Length == 0)
            {
                Console.WriteLine("Failed to resolve \"{0}\" to a device.", filter.deviceName);
                return;
            }

            foreach (RenraTroDevice device in devices)
            {
                IBuffersTxComponentStates txBuffer = device.TxBuffer;
                // The command instance itself is passed to both calls, so the same object is
                // handed in when stopping as when starting.
                bool succeeded = state ? txBuffer.StartBuffering(this) : txBuffer.StopBuffering(this);
                // The prefix yields lines such as "Successfully set TX buffering state to True for
                // X." or "Failed to set ...", one per matched device.
                Console.WriteLine("{0} set TX buffering state to {1} for {2}.", succeeded ? "Successfully " : "Failed to ", state, device);
            }
        }
    }
}
