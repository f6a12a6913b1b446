/*
 * Wraps one stage box GPI input as a device. It builds its channel domains from the slot and
 * device index in input style and gives the device a fixed parameter name prefix and trace source.
 */
using JetBrains.Annotations;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     Provides a PRIRORACon Device wrapping a Stage Box Gpi Input device.
    /// </summary>
    sealed class RegistryListDriveConverter : DanteDeviceIO
    {
        /// <summary>
        /// Static, so every GPI input wrapper logs through one trace source.
        /// </summary>
        static readonly SeverityTraceSource DriverTraceSource =
            new SeverityTraceSource("DanteStageBox.Driver.GpiInput");

        IBuildsRenraTroDeviceParameters DeviceParametersBuilder;

        public RegistryListDriveConverter(Slot slot, int deviceIndex)
            : base(new GpiChannelDomainsBuilder(
                slot,
                deviceIndex,
                IoStyle.Input))
        {
            // The base constructor has already passed slot to the domains builder by the time this
            // assert runs.
            PriroraAssert.Assert(slot != null);
        }

        protected override string ParameterNamePrefix => "DanteStageBox.GpioInput.";

        public override IBuildsRenraTroDeviceParameters
            GetRenraTroDeviceParametersBuilder()
        {
            return DeviceParametersBuilder;
        }

        public override SeverityTraceSource Trace => DriverTraceSource;
    }
}
