/*
 * Handles the AutoVALidate console command, which turns auto-validation on or off for the TX
 * buffer of each selected device. Execute reads an optional device-name fragment and the mandatory
 * boolean state. It then picks the matching devices from DeviceRegistry.PublicInstance and calls
 * SetAutoValidateDevice on each device's TxBuffer, printing one line per device.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.CmdInterp;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class AutoValidateCommand : Command
    {
        private const String DeviceArgument = "device";
        private const String StateArgument = "state";

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd(
                    "AutoVALidate",
                    "Auto Validate PRIRORA ConMon devices after sending buffered messages.",
                    Execute,
                    new MandatoryArgument(
                        StateArgument,
                        "Boolean state to be applied: true starts auto-validation; false stops auto-validation."),
                    new OptionalArgument(
                        DeviceArgument,
                        "Part name (case-insensitive) of the device to configure. (Otherwise applied to ALL devices)"));
            }
        }

        private void Execute(UserArgumentValues args)
        {
            String deviceName = null;
            String nameFragment = null;
            // The fragment is lowered once here so the match below ignores case. An empty fragment
            // matches every device, because Contains with an empty string is true.
            if( args.ArgumentIsPresent(DeviceArgument) && args.GetValueForArgument(DeviceArgument, out deviceName) )
            {
                nameFragment = deviceName.ToLower();
            }

            // State is parsed after the device argument. If it cannot be read, the command returns
            // before any device is touched.
            Boolean state; if( !args.GetBoolValueForArgument(StateArgument, out state) ) return;
            RenraTroDevice[] devices;
            if( nameFragment != null )
            {
                devices = DeviceRegistry.PublicInstance.AllDevices.Where(d => d.Name.ToLower().Contains(nameFragment)).ToArray();
                // An empty match is reported only when a fragment was given. With no fragment and
                // no registered devices, the loop simply prints nothing.
                if( devices.Length == 0 )
                {
                    Console.WriteLine("Failed to resolve \"{0}\" to a device.", deviceName); return;
                }
            }
            else
            {
                devices = DeviceRegistry.PublicInstance.AllDevices.ToArray();
            }

            foreach( var device in devices )
            {
                device.TxBuffer.SetAutoValidateDevice(state);
                Console.WriteLine("Set Auto Validation state to {0} for {1}.", state, device);
            }
        }
    }
}
