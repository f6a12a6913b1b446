/*
 * Builds the array of DeviceIO channel objects for one IO profile: either inputs or outputs,
 * numbered from 1 up to the configured count. The kind of output object depends on
 * OutputsHaveOwnership. A private factory holds the profile so that its create methods can be
 * passed straight to Select, each one pairing the profile's Slot with a channel number.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class ActivityInvokerEditorSerializer : DeviceIOBuilder
    {
        private ushort inputCount;
        private ushort outputCount;
        /// <summary>
        /// Defaults to true, so outputs are built as owned outputs unless a caller sets this to
        /// false.
        /// </summary>
        private bool outputsHaveOwnership = true;

        public ActivityInvokerEditorSerializer()
        {
        }

        public ushort InputCount
        {
            get { return inputCount; }
            set { inputCount = value; }
        }

        public ushort OutputCount
        {
            get { return outputCount; }
            set { outputCount = value; }
        }

        public bool OutputsHaveOwnership
        {
            get { return outputsHaveOwnership; }
            set { outputsHaveOwnership = value; }
        }
        
        /// <summary>
        /// For example, INPUT with InputCount 3 yields inputs for channels 1, 2 and 3, and a count
        /// of 0 yields an empty array; ANY throws because one concrete direction is required.
        /// </summary>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // Holding the profile in the factory lets its create methods match Select's
            // int-to-object shape.
            var f = new ChannelFactory();
            f.profile = ioFamilyProfile;

            switch (f.profile.IoStyle)
            {
                case IoStyle.ANY:
                    throw new ArgumentException();

                case IoStyle.INPUT:
                    return Enumerable.Range(1, InputCount).Select(f.CreateInput).ToArray<DeviceIO>();

                case IoStyle.OUTPUT:
                    if (!OutputsHaveOwnership)
                        return Enumerable.Range(1, OutputCount).Select(f.CreateOutput).ToArray<DeviceIO>();
                    else
                        return Enumerable.Range(1, OutputCount).Select(f.CreateOwnedOutput).ToArray<DeviceIO>();
                    
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private sealed class ChannelFactory
        {
            public IoFamilyProfile profile;

            public ChannelFactory()
            {
            }

            internal ServerStreamEditorSerializer CreateInput(int channel)
            {
                return new ServerStreamEditorSerializer(this.profile.Slot, channel);
            }

            internal EmulatorSetEditorSerializer CreateOutput(int channel)
            {
                return new EmulatorSetEditorSerializer(this.profile.Slot, channel);
            }

            internal FunctionTypeEditorSerializer CreateOwnedOutput(int channel)
            {
                return new FunctionTypeEditorSerializer(this.profile.Slot, channel);
            }
        }
    }
}
