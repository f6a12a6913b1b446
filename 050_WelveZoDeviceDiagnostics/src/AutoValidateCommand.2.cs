/*
 * Registers the AutoVALidate console command, which switches auto-validation on or off in the TX
 * buffer of PRIRORA ConMon devices. The class is exported through MEF as a Command, and BuildCmd
 * binds the mandatory state argument and the optional device argument to Execute. Execute parses
 * the state, resolves the target devices from the registry, then calls SetAutoValidateDevice on
 * each one and echoes the new state.
 */
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Device;
using PRIRORA.CmdInterp;
using DeviceRegistry = PRIRORA.DanteDotNet.ConMon.DeviceRegistry;
using System.ComponentModel.Composition;
using System.Linq;
using System;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
    internal sealed class AutoValidateCommand : PRIRORA.WelveZo.Diagnostics.Command
    {
        private const string DeviceArgument = "device";
        private const string StateArgument = "state";

        public AutoValidateCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get
            {
                return new Cmd("AutoVALidate", "Auto Validate PRIRORA ConMon devices after sending buffered messages.", Execute,
                    new MandatoryArgument(StateArgument, "Boolean state to be applied: true starts auto-validation; false stops auto-validation."),
                    new OptionalArgument(DeviceArgument, "Part name (case-insensitive) of the device to configure. (Otherwise applied to ALL devices)")
                    );
            }
        }

        private void Execute(UserArgumentValues args)
        {
            string nameFilter = null;
            string deviceName = null;
            // The filter is lowered once here, and each device name is lowered inside the query,
            // so the substring match ignores case.
            if (args.ArgumentIsPresent(DeviceArgument) && args.GetValueForArgument(DeviceArgument, out deviceName))
                nameFilter = deviceName.ToLower();

            bool state;
            // The state is parsed before any device lookup, so a missing or unreadable state ends
            // the command with no device changed.
            if (!args.GetBoolValueForArgument(StateArgument, out state))
                return;
            RenraTroDevice[] devices;
            if (nameFilter != null)
            {
                devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().Where(d => d.Name.ToLower().Contains(nameFilter)).ToArray();
                // Only a filter that matches nothing is reported; with no filter, an empty
                // registry just prints nothing.
                if (devices.Length == 0)
                {
                    Console.WriteLine("Failed to resolve \"{0}\" to a device.", deviceName);
                    return;
                }
            }
            else
                devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().ToArray();

            foreach (var newDevice in devices)
            {
                newDevice.TxBuffer.SetAutoValidateDevice(state);
                Console.WriteLine("Set Auto Validation state to {0} for {1}.", state, newDevice);
            }
        }
    }
}
