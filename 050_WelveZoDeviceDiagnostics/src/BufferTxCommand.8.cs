/*
 * Exports a command that starts or stops TX buffering on devices whose name equals the given one
 * exactly. Execute reads both mandatory arguments and returns silently if either can't be read. It
 * then selects the matching devices from the lookup and calls StartBuffering or StopBuffering on
 * each device's TxBuffer, passing this command, and prints whether each call succeeded.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class BufferTxCommand : Command
    {
        private const string DeviceArgument = "device";
        private const string StateArgument = "state";

        [Import]
        public ILooksUpDevices DevicesLookup { get; private set; }

        public BufferTxCommand() {}

        public override CmdBase BuildCmd => new Cmd(
            "BUFFERTX",
            "Configures TX buffering on PRIRORA ConMon devices.",
            Execute,
            new MandatoryArgument(DeviceArgument, "Exact name (case-sensitive) of the device to configure."),
            new MandatoryArgument(StateArgument, "Boolean state to be applied: true starts TX buffering; false stops buffering and causes all buffered data to be transmitted."));

        private void Execute(UserArgumentValues arguments)
        {
            var matcher = new ExactDeviceNameMatcher();
            // The name is written straight into the matcher's field, so Matches later compares
            // against exactly the text the user typed.
            if (!arguments.GetValueForArgument(DeviceArgument, out matcher.deviceName))
            {
                return;
            }

            if (!arguments.GetBoolValueForArgment(StateArgument, out bool startBuffering))
            {
                return;
            }

            // Every device with that exact name is affected, not just the first; a name differing
            // only in case matches none.
            var devices = DevicesLookup.AllDevices.Where(matcher.Matches).ToArray();
            if (devices.Length == 0)
            {
                System.Console.WriteLine(@"Failed to resolve ""{0}"" to a device.", matcher.deviceName);
                return;
            }

            foreach (var device in devices)
            {
                IBuffersTxComponentStates txBuffer = device.TxBuffer;
                // Each device gets its own result line, so some can succeed while others fail in
                // one run.
                bool succeeded = startBuffering ? txBuffer.StartBuffering(this) : txBuffer.StopBuffering(this);
                System.Console.WriteLine(@"{0} set TX buffering state to {1} for {2}.", succeeded ? @"Successfully " : @"Failed to ", startBuffering, device);
            }
        }

        private sealed class ExactDeviceNameMatcher
        {
            public string deviceName;

            public ExactDeviceNameMatcher()
            {
            }

            internal bool Matches(RenraTroDevice device)
            {
                // string.Equals with no comparison argument is ordinal and case-sensitive.
                return string.Equals(device.Name, this.deviceName);
            }
        }
    }
}
