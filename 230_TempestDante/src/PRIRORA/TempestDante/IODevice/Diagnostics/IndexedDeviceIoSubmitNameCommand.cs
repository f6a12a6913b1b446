/*
 * Registers an "IOSubmitName" command for one fixed device index as soon as the object is
 * constructed. When run, the command looks up the device at that index and prints its name. It
 * then reads the name, IO index and slot switches and requests the new name on the matching audio
 * IOs across all of the device's IO collections.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.Diagnostics
{
    public class IndexedDeviceIoSubmitNameCommand
    {
        private readonly IHostsDevices _devicesHost;
        private readonly int _deviceIndex;

        /// <summary>
        /// Both the host and the level must be non-null. The slot switch's help text is the list of
        /// IoSlotId enum names, separated by spaces.
        /// </summary>
        public IndexedDeviceIoSubmitNameCommand(IHostsDevices devicesHost, int deviceIndex, CmdLevel cmdLevel) {
            PriroraAssert.Assert(devicesHost != null, $"{nameof(devicesHost)} != null");
            PriroraAssert.Assert(cmdLevel != null, $"{nameof(cmdLevel)} != null");

            _devicesHost = devicesHost;
            _deviceIndex = deviceIndex;

            cmdLevel.AddCmd(new Cmd(
                "IOSubmitName",
                $"Submit a new name to the device IO at index {deviceIndex}",
                SubmitName,
                new SwitchValueArgument('i', IndexArgument, "Index to set."),
                new SwitchValueArgument('n', NameArgument, "Name to set."),
                new SwitchValueArgument('s', SlotArgument, Enum.GetNames(typeof(DeviceIOCollection.IoSlotId)).AsString(false, true, " "))));
        }

        private void SubmitName(UserArgumentValues arguments) {
            var device = _devicesHost.GetDeviceAtIndex(_deviceIndex);
            if (device!= null) {
                Console.WriteLine($"Device at {_deviceIndex}: \"{device.Name}\"");

                // If any of the three switches is missing or fails to parse, the command returns
                // silently after the device line has already been printed.
                if (!arguments.GetValueForArgument(NameArgument, out string name) ||
                    !arguments.GetUInt32ValueForArgument(IndexArgument, out uint index) ||
                    !arguments.GetEnumValueForArgument(SlotArgument, out DeviceIOCollection.IoSlotId ioType)) return;

                // From each collection, the IO at the given index is taken from the inputs when
                // the slot is Input, and from the outputs for every other slot value. Null results
                // and IOs that carry no audio are dropped. Only IOs implementing INamed receive
                // the request.
                device.DeviceIOCollections.Select(collection => ioType == DeviceIOCollection.IoSlotId.Input ? (DeviceIO) collection.GetInput((ushort)index) : collection.GetOutput((ushort)index))
                    .Where(io => io?.NetIO.CarriedSignals == SolraLor.Signals.Audio)
                    .ForEach(io => { if (io is INamed named) { named.RequestSetName(name, null); } });
            }
            else Console.WriteLine($"No device at index {_deviceIndex}");
        }

        /// <summary>
        /// These names serve both as the switch keys when the command is declared and as the keys
        /// when values are read back.
        /// </summary>
        private const string NameArgument = "Name";
        private const string IndexArgument = "Index";
        private const string SlotArgument = "IoSlot";
    }
}
