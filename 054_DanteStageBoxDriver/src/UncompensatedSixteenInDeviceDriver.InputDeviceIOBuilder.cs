/*
 * Builds stage box input or output IO objects for one IO family from two counts that are set
 * before building. Primary input subscription families get InputCount StageBoxInputIO objects, and
 * input-to-output families get OutputCount StageBoxOutputIO objects. Both are numbered from 1.
 * Input-to-input families throw ArgumentException, and any other style throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class StageBoxDeviceIOBuilder
        : DeviceIOBuilder
    {
        /// <summary>
        /// Defaults to 0 until set; building input IO then yields an empty array.
        /// </summary>
        private UInt16 inputCount;

        private UInt16 outputCount;

        /// <summary>
        /// Both counts start at 0; callers set InputCount and OutputCount before calling
        /// BuildDeviceIO.
        /// </summary>
        public StageBoxDeviceIOBuilder()
        {
        }

        public UInt16 InputCount
        {
            get
            {
                return inputCount;
            }
            set
            {
                inputCount = value;
            }
        }


        public UInt16 OutputCount
        {
            get
            {
                return outputCount;
            }
            set
            {
                outputCount = value;
            }
        }


        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.InputToInputSubscriptionRoutingAssigner:
                    throw new ArgumentException();
                case IoStyle.PrimaryInputSubscriptionRoutingAssigner:
                    return
                        Enumerable.Range(1, InputCount)
                            .Select(index => new StageBoxInputIO(ioFamilyProfile.Slot, index))
                            .ToArray<DeviceIO>();
                case IoStyle.InputToOutputRoutingAssigner:
                    return
                        Enumerable.Range(1, OutputCount)
                            .Select(index => new StageBoxOutputIO(ioFamilyProfile.Slot, index))
                            .ToArray<DeviceIO>();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
