/*
 * Builds numbered DeviceIO entries for a slot from two settable counts. Source profiles get one
 * OutlineSerializer per input, and sink profiles get one PaneInfo per output.
 */
using System;
using System.Linq;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class ToolbarServiceGroupAttribute : DeviceIOBuilder
    {
        /// <summary>
        /// Both counts stay 0 until set, which makes BuildDeviceIO return empty arrays. Being
        /// ushort, they can never be negative.
        /// </summary>
        private ushort inputCount;
        private ushort outputCount;

        public ushort InputCount
        {
            get { return this.inputCount; }
            set { this.inputCount = value; }
        }

        public ushort OutputCount
        {
            get { return this.outputCount; }
            set { this.outputCount = value; }
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.Unknown:
                    throw new ArgumentException();
                case IoStyle.Source:
                    // Enumerable.Range(1, n) numbers channels from 1, so an InputCount of 3 yields
                    // indices 1, 2 and 3. Each call creates new objects.
                    return (from index in Enumerable.Range(1, this.InputCount)
                            select new OutlineSerializer(ioFamilyProfile.Slot, index)).ToArray<DeviceIO>();
                case IoStyle.Sink:
                    return (from index in Enumerable.Range(1, this.OutputCount)
                            select new PaneInfo(ioFamilyProfile.Slot, index)).ToArray<DeviceIO>();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
