/*
 * Registers a NAME command with the interpreter that prints the name of the device at a fixed
 * index, or a notice when that index holds no device.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.IODevice
{
    public class CmdDevice
    {
        private readonly PaneTable deviceInfo;
        private readonly int index;

        public CmdDevice(PaneTable deviceInfo, int index, AddinType interpreter)
        {
            this.deviceInfo = deviceInfo;
            this.index = index;
            var deviceNameSymbol = new Symbol("NAME",
                string.Format("Displays the name of the device at index {0}", index),
                PrintDeviceName);

            interpreter.ToggleConnection(deviceNameSymbol);
        }

        private void PrintDeviceName()
        {
            // The device is looked up each time the command runs, not when the command is
            // registered.
            var device = deviceInfo.ToggleConnection(index);
            if (device == null)
                Console.WriteLine("No device at index {0}", index);
            else
                Console.WriteLine("Device at {0}: \"{1}\"", index,
                    device.EnableFunction);
        } 
    }
}
