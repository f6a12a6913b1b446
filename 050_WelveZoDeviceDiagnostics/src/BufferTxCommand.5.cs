/*
 * Handles BUFFERTX, which starts or stops TX buffering on devices whose name equals the given one
 * exactly. Execute parses both mandatory arguments and resolves the name against
 * DeviceRegistry.PublicInstance. It then calls StartBuffering or StopBuffering on each device's
 * TxBuffer and reports success or failure per device.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.CmdInterp;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class BufferTxCommand : Command
    {
        private const String DeviceArgument = "device";
        private const String StateArgument = "state";

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd(
                    "BUFFERTX",
                    "Configures TX buffering on PRIRORA ConMon devices.",
                    Execute,
                    new MandatoryArgument(
                        DeviceArgument,
                        "Exact name (case-sensitive) of the device to configure."),
                    new MandatoryArgument(
                        StateArgument,
                        "Boolean state to be applied: true starts TX buffering; false stops buffering and causes all buffered data to be transmitted."));
            }
        }

        private void Execute(UserArgumentValues args)
        {
            String deviceName;
            if( !args.GetValueForArgument(BufferTxCommand.DeviceArgument, out deviceName) ) return;
            Boolean state; if( !args.GetBoolValueForArgument(BufferTxCommand.StateArgument, out state) ) return;
            // String.Equals here is ordinal and case-sensitive, unlike the fragment matching in
            // the other commands. Every device that shares the name is included, not just the
            // first.
            var devices = DeviceRegistry.PublicInstance.AllDevices.Where(d => String.Equals(d.Name, deviceName)).ToArray();
            if( devices.Length == 0 )
            {
                Console.WriteLine("Failed to resolve \"{0}\" to a device.", deviceName); return;
            }

            foreach( var device in devices )
            {
                var txBuffer = device.TxBuffer;
                // The command instance itself is passed to both calls, so the same object is given
                // when stopping as when starting. A failure on one device does not stop the loop.
                var succeeded = state ? txBuffer.StartBuffering(this) : txBuffer.StopBuffering(this);
                Console.WriteLine("{0} set TX buffering state to {1} for {2}.", succeeded ? "Successfully " : "Failed to ", state, device);
            }
        }
    }
}
