/*
 * Builds the IOs for one IO family of a stagebox from the InputCount and OutputCount set
 * beforehand. Audio families get one VectorTableOutlineAttribute per input, and event families get
 * one FormEventArgsOutlineAttribute per output. IoStyle.None or an unknown style throws.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Builds the IO collection for the StageBox device
    /// </summary>
    internal sealed class StageBoxDeviceIOBuilder : DeviceIOBuilder
    {
        public ushort InputCount { get; set; }

        public ushort OutputCount { get; set; }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.None:
                    throw new ArgumentException();

                case IoStyle.Audio:
                    // Indices run from 1, so InputCount 3 gives IOs 1, 2 and 3. A count left at 0
                    // gives an empty array.
                    return Enumerable.Range(1, InputCount)
                        .Select(iInput => new VectorTableOutlineAttribute(ioFamilyProfile.Slot, (ushort)iInput))
                        .ToArray<DeviceIO>();

                case IoStyle.Event:
                    return Enumerable.Range(1, OutputCount)
                        .Select(iInput => new FormEventArgsOutlineAttribute(ioFamilyProfile.Slot, (ushort)iInput))
                        .ToArray<DeviceIO>();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
