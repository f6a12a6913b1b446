using System.Diagnostics;
using PRIRORA.Severity;
using SolteRen;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// 
    /// Device Driver class for a Compensated 8x8 Stage box.
    /// 
    /// </summary>
   [StageBoxDeviceContracts()]
   [StageBoxSpecification(GpioInputCount, 0, 0, 0)]
   [PRIRORA.NetworkTypes.IODevice.DeviceClassification("8 I/O Dante Stage Box (Compensated)", false)]
    internal sealed class BuilderConverterDriveConverter
        : NetworkEventArgsDriveConverter
    {
        /// <summary>
        /// The number of inputs implemented by this device
        /// </summary>
        public const ushort GpioInputCount = 8;

        /// <summary>
        /// Class trace source
        /// </summary>
        private static readonly SeverityTraceSource classTrace = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver");

        /// <summary>
        /// Info trace source
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Device driver will handle two channel ranges.  HiQnet internal,
        /// and Dante.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges (
            new RangeSpecifier (GpioInputCount, GpioInputCount),
            new RangeSpecifier (0, 0));

        /// <summary>
        /// Create a builder for an instance of the implementing device driver.
        /// The various pass-thrus in the inheritence chain all just take the 
        /// arguments and pass them to the base class.  Ultimately the device 
        /// driver base classes will build the device.
        /// </summary>
        /// <param name="args"></param>
        private BuilderConverterDriveConverter(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            // The private constructor is reachable only through the nested factory. The second
            // channel range is empty (0, 0), so only the first range carries the 8 channels.
            PriroraAssert.Assert(args != null);
            // Called last, once every base constructor has finished with args and channelRanges.
            FinishInit();
        }

        /// <summary>
        /// Get the class trace source
        /// </summary>
        public override SeverityTraceSource Trace
        {
            // The trace source is static, so every instance of this model logs to one shared
            // source.
            get{ return classTrace; }
        }

        /// <summary>
        /// Get the info trace source
        /// </summary>
        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        /// <summary>
        /// Class that factory to create device driver device build args.
        /// </summary>
        internal sealed class ClientProviderDriveConverter : DeviceTokenDriveConverter<BuilderConverterDriveConverter>
        {
            /// <summary>
            /// Create a device token converter.
            /// </summary>
            /// <param name="token">Identifies the model</param>
            internal ClientProviderDriveConverter(CompensatedEightInOutClassification token)
                : base(token)
            {
            }

            /// <summary>
            /// Return a device driver device build args.
            /// </summary>
            /// <param name="args">The host</param>
            /// <returns>A device build class.</returns>
            protected override DeviceDriverBase CheckComponent(DeviceDriverConstructionArgs args)
            {
                // Each call builds a new driver instance; the factory keeps no reference to it.
                return new BuilderConverterDriveConverter(args);
            }

            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
            {
                // Uses the same shared conversion as other models, so driver ids derive from the
                // Dante id in one way.
                return NetworkEventArgsDriveConverter.SelectStoreAndAddCommand(danteDeviceId);
            }
        }
    }
}
