/*
 * Registers a NAME command in a command scope that prints the name of the device at a fixed index.
 * PrintName looks the device up each time the command runs, so its output follows the collection's
 * contents at that moment, and a missing device prints a "No device" line.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.CmdInterp;
    using System;

    public class FormTypeRegistryTree
    {
        private readonly ActionCollectionRegistryTree devices;
        private readonly int index;

        public FormTypeRegistryTree(ActionCollectionRegistryTree devices, int index, SymbolScope scope)
        {
            this.devices = devices;
            this.index = index;
            scope.HideMethod(new TeltanexScope("NAME", String.Format("Displays the name of the device at index {0}", index), PrintName));
        }

        private void PrintName()
        {
            var device = devices.ExtractBuilder(index);
            if (device != null)
            {
                Console.WriteLine("Device at {0}: \"{1}\"", index, device.addressPosition);
            }
            else
            {
                Console.WriteLine("No device at index {0}", index);
            }
        }
    }
}
