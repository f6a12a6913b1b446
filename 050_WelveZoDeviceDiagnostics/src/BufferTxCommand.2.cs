/*
 * Registers the BUFFERTX console command, exported through MEF as a Command, which starts or stops
 * TX buffering on named PRIRORA ConMon devices. Execute parses both mandatory arguments and picks
 * devices by exact name from the registry. It then calls StartBuffering or StopBuffering on each
 * device's TxBuffer and reports success or failure for each device.
 */
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Device;
using PRIRORA.CmdInterp;
using DeviceRegistry = PRIRORA.DanteDotNet.ConMon.DeviceRegistry;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class BufferTxCommand : PRIRORA.WelveZo.Diagnostics.Command
    {
        private const string DeviceArgument = "device";
        private const string StateArgument = "state";

        public BufferTxCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("BUFFERTX", "Configures TX buffering on PRIRORA ConMon devices.", Execute,
                    new MandatoryArgument(DeviceArgument, "Exact name (case-sensitive) of the device to configure."),
                    new MandatoryArgument(StateArgument, "Boolean state to be applied: true starts TX buffering; false stops buffering and causes all buffered data to be transmitted.")
                    );
            }
        }

        private void Execute(UserArgumentValues args)
        {
            string deviceName;
            if (!args.GetValueForArgument(DeviceArgument, out deviceName))
                return;

            bool state;
            if (!args.GetBoolValueForArgument(StateArgument, out state))
                return;

            // string.Equals compares ordinally, so the name must match exactly, including case;
            // every registered device with that name is affected, not just the first.
            var devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().Where(d => string.Equals(d.Name, deviceName)).ToArray();
            if (devices.Length == 0)
            {
                Console.WriteLine("Failed to resolve \"{0}\" to a device.", deviceName);
                return;
            }

            foreach (var newDevice in devices)
            {
                IBuffersTxComponentStates txBuffer = newDevice.TxBuffer;
                // The command instance itself is passed as the argument to both calls; the
                // returned bool only selects the wording of the message below.
                var action = state ? txBuffer.StartBuffering(this) : txBuffer.StopBuffering(this);
                Console.WriteLine("{0} set TX buffering state to {1} for {2}.", action ? "Successfully " : "Failed to ", state, newDevice);
            }
        }
    }
}
