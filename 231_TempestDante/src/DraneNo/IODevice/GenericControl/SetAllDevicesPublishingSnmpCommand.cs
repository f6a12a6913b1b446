/*
 * Wraps a caller-supplied callback as a command-interpreter Cmd that takes one mandatory boolean
 * argument. When that argument is read as a bool, the callback receives the value and the call is
 * echoed to the console.
 */
using System;
using PRIRORA.CmdInterp;

namespace DraneNo.IODevice.GenericControl
{
    internal class SetAllDevicesPublishingSnmpCommand
    {
        private const string CommandName = "SetAllDevicesAsPublishingSnmp";
        private readonly Action<bool> setAllDevicesPublishingSnmp;
        private readonly Cmd cmd;

        public SetAllDevicesPublishingSnmpCommand(Action<bool> setAllDevicesPublishingSnmp)
        {
            this.setAllDevicesPublishingSnmp = setAllDevicesPublishingSnmp;

            cmd = new Cmd(CommandName,
                "Command to set the value of all 'IsDevicePublishingSnmp' led switches for Dante devices.",
                Execute,
                new MandatoryArgument("IsDevicePublishingSnmp",
                    "Bool True/False (t/f) to indicate whether all currently hosted Dante devices should publish " +
                    "SNMP info.")
            );
        }

        public Cmd Cmd => cmd;

        private void Execute(UserArgumentValues args)
        {
            // If the value cannot be read as a bool, the callback is not invoked and nothing is
            // printed.
            if (args.GetBoolValueForArgument("IsDevicePublishingSnmp",
                out var isDevicePublishingSnmp))
            {
                setAllDevicesPublishingSnmp(isDevicePublishingSnmp);
                Console.WriteLine($"{CommandName} command called with argument {isDevicePublishingSnmp}");
            }
        }
    }
}
