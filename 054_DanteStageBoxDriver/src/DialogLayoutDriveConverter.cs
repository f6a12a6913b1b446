using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.IODevice;
using SolteRen;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// 
    /// Device Driver class for a Compensated 16in Stage Box.
    /// 
    /// </summary>
   [StageBoxDeviceContracts()]
   [StageBoxSpecification(GpioInputCount, 0, 0, 0)]
   [PRIRORA.NetworkTypes.IODevice.DeviceClassification("16 In Dante Stage Box (Compensated)", false)]
    internal sealed class DialogLayoutDriveConverter
        : NetworkEventArgsDriveConverter
    {
        /// <summary>
        /// The number of inputs implemented by this device
        /// </summary>
        public const ushort GpioInputCount = 16;

        /// <summary>
        /// Class trace source
        /// </summary>
        private static readonly SeverityTraceSource classTrace = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver");

        /// <summary>
        /// Info trace source
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Device driver will handle two channel ranges.  HiQnet internal,
        /// and Dante.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges (
            new RangeSpecifier (GpioInputCount, GpioInputCount),
            new RangeSpecifier (0, 0));

        /// <summary>
        /// Create a builder for a 16in Compensated Stage Box device driver
        /// instance. The various pass-thrus in the inheritence chain all just 
        /// take the arguments and pass them to the base class.  Ultimately 
        /// the device driver base classes will build the device.
        /// </summary>
        /// <param name="args">The host</param>
        private DialogLayoutDriveConverter(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            // The private constructor is reachable only through the nested factory. The second
            // channel range is empty (0, 0), so only the first range carries the 16 channels.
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
        /// Class that factory to create device driver build args.
        /// </summary>
        internal sealed class StoreConverterDriveConverter : DeviceTokenDriveConverter<DialogLayoutDriveConverter>
        {
            /// <summary>
            /// Create a device token converter.
            /// </summary>
            /// <param name="token">Identifies the model</param>
            internal StoreConverterDriveConverter(CompensatedSixteenInClassification token)
                : base(token)
            {
            }

            /// <summary>
            /// Return a device driver build args.
            /// </summary>
            /// <param name="args">The host</param>
            /// <returns>A device driver build args.</returns>
            protected override DeviceDriverBase CheckComponent(DeviceDriverConstructionArgs args)
            {
                // Each call builds a new driver instance; the factory keeps no reference to it.
                return new DialogLayoutDriveConverter(args);
            }

            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
            {
                // Uses the same shared conversion as the 8 I/O model, so driver ids follow one
                // rule across models.
                return NetworkEventArgsDriveConverter.SelectStoreAndAddCommand(danteDeviceId);
            }
        }
    }
}
