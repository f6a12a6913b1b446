/*
 * Adds a NAME command to a command level that prints the name of the device at one fixed index of
 * a device host, or a notice when that index holds no device.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Diagnostics
{
    public class IndexedDeviceNameCommand
    {
        private readonly IHostsDevices devicesHost;

        /// <summary>
        /// Fixed at construction and shown in the command's help text.
        /// </summary>
        private readonly int deviceIndex;

        public IndexedDeviceNameCommand(IHostsDevices devicesHost, int deviceIndex, CmdLevel cmdLevel)
        {
            PriroraAssert.Assert(devicesHost != null, "devicesHost != null");
            PriroraAssert.Assert(cmdLevel != null, "cmdLevel != null");
            this.devicesHost = devicesHost;
            this.deviceIndex = deviceIndex;
            cmdLevel.AddCmd(new Cmd("NAME",
                                    $"Displays the name of the device at index {deviceIndex}",
                                    DisplayDeviceName));
        }

        private void DisplayDeviceName()
        {
            // The device is fetched each time the command runs, so the output reflects the host's
            // contents at that moment, not when the command was registered.
            DeviceDriverBase deviceAtIndex = devicesHost.GetDeviceAtIndex(deviceIndex);

            if (deviceAtIndex != null)
            {
                System.Console.WriteLine("Device at {0}: \"{1}\"",
                                         deviceIndex,
                                         deviceAtIndex.Name);
            }
            else
            {
                System.Console.WriteLine("No device at index {0}",
                                         deviceIndex);
            }
        }
    }
}
