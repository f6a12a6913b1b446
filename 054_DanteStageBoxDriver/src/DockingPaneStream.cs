using System;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Builds the device IO for a slot from the I/O style of its profile, numbering channels from
    /// 1.
    /// </summary>
    internal sealed class DockingPaneStream
        : PRIRORA.IODevice.DeviceIOBuilder
    {
        private PRIRORA.TempestDante.IODevice.ResourceImporter resourceImporter;

        /// <summary>
        /// Both counts default to zero, which yields an empty channel array.
        /// </summary>
        private ushort inputCount;

        private ushort outputCount;

        public DockingPaneStream(PRIRORA.TempestDante.IODevice.ResourceImporter resourceImporter)
        {
            this.resourceImporter = resourceImporter;
        }

        /// <summary>
        /// Gets or sets the input count. The default value is zero.
        /// When the I/O style is that of a fixed output slot, then this value has no effect.
        /// </summary>
        /// <value>The input count.</value>
        // ReSharper disable once ConvertPropertyToExpressionBody
        public ushort InputCount
        {
            get { return inputCount; }
            set { inputCount = value; }
        }

        /// <summary>
        /// Gets or sets the output count. The default value is zero.
        /// When the I/O style is that of a fixed input slot, then this value has no effect.
        /// </summary>
        /// <value>The output count.</value>
        // ReSharper disable once ConvertPropertyToExpressionBody
        public ushort OutputCount
        {
            get { return outputCount; }
            set { outputCount = value; }
        }

        /// <summary>
        /// Enumerable.Range(1, n) gives channel numbers 1 to n; a count of 4 gives channels 1, 2, 3
        /// and 4.
        /// </summary>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            CommonFactoryArgs factoryArgs = new CommonFactoryArgs();
            factoryArgs.builder = this;
            factoryArgs.ioFamilyProfile = ioFamilyProfile;

            switch (factoryArgs.ioFamilyProfile.IoStyle)
            {
                // An RxOnly style has no branch here and is rejected with an ArgumentException.
                case (PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.RxOnly):
                    throw new ArgumentException();
                case (PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.TxOnly):
                    // TxOnly builds input channels from InputCount; OutputCount is ignored.
                    return
                        Enumerable.Range(1, InputCount).Select<int, DeviceIO>(factoryArgs.CreateInputChannel).ToArray
                            ();
                case (PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.RxTx):
                    // RxTx builds output channels from OutputCount only; InputCount is ignored for
                    // this style.
                    return
                        Enumerable.Range(1, OutputCount).Select<int, DeviceIO>(factoryArgs.CreateOutputChannel).ToArray();
                default:
                    // Any IoStyle value outside the three known cases is rejected.
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    resourceImporter = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Holds the profile and the builder so channel creation can be passed to Select as a
        /// method group.
        /// </summary>
        private sealed class CommonFactoryArgs
        {
            public PRIRORA.SolraLor.IoFamilyProfile ioFamilyProfile;
            public DockingPaneStream builder;

            /// <summary>
            /// Reads the importer through the builder when each channel is created, so it must run
            /// before Dispose clears the importer.
            /// </summary>
            internal SymbolEventArgs CreateInputChannel(int channelNumber)
            {
                return new SymbolEventArgs(ioFamilyProfile.Slot, channelNumber,
                    builder.resourceImporter.ParameterRangeBuilder);
            }

            internal PluginFactory CreateOutputChannel(int channelNumber)
            {
                return new PluginFactory(ioFamilyProfile.Slot, channelNumber,
                    builder.resourceImporter.ParameterRangeBuilder);
            }
        }
    }
}
