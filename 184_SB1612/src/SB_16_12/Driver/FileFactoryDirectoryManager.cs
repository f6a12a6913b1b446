/*
 * Builds the driver for the "SB 16.12 B" device, a reduced counterpart keyed by
 * CompensatedDeviceParameterId. A nested factory creates the driver. BuildAndRegisterIO lets the
 * base build the IO, then takes the card's IO collection to do two things. It passes the base
 * routing parameter to each input, and it collects the inputs' flag parameters into the
 * ClippingAttention aggregate. Unlike the A variant, it registers no attention or
 * gain-compensation switches, includes no output flags, and keeps no cached IO or event
 * subscriptions.
 */
using PRIRORA.IODevice;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System.Linq;

namespace SB_16_12.Driver
{
    [SB_16_12_SpecificationAttribute(0x10, 0, 0, 0, 0, 0, 0, ImplementsRenraTroProtocol=true), DeviceClassification("SB 16.12 B", false), DeviceContracts]
    internal sealed class FileFactoryDirectoryManager : SymbolEventArgsDirectoryManager<CompensatedDeviceParameterId>
    {
        #region Fields

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_B_DeviceDriver");
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_B_DeviceDriver(info)", SourceLevels.Information);

        #endregion

        #region Constructors

        public FileFactoryDirectoryManager(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        #endregion

        #region Properties

        public override SeverityTraceSource Trace => trace;

        public override SeverityTraceSource InfoTrace => infoTrace;

        internal sealed class MenuItemFactoryDirectoryManager : ActivityAttributeDirectoryManager<FileFactoryDirectoryManager>
        {
            internal MenuItemFactoryDirectoryManager(SB_16_12_B_DeviceClassification classification)
                : base(classification)
            {
            }

            /// <summary>
            /// Called by the base factory for each device at the given host index.
            /// </summary>
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost) => 
                new FileFactoryDirectoryManager(host, indexOnHost);
        }

        #endregion

        #region Methods


        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder() => 
            new DockingPaneDesignerDirectoryManager();

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base must build the IO first, because the card collection is looked up right
            // after.
            base.BuildAndRegisterIO(netHost);
            // The collection is passed along as a local rather than stored, since nothing here
            // reads it later.
            DeviceIOCollection deviceIOCollection = base.GetDeviceIOCollection(SubHostId.Card);
            this.UnregisterDiskAndReplaceDomain(deviceIOCollection);
            this.PrintTextFileAndReplaceDomain(deviceIOCollection);
        }

        protected override LocalOwnershipStateDeviceParameter UpdateOutlineAndReplaceDomain() => 
            base.GetDeviceParameter<LocalOwnershipStateDeviceParameter>(CompensatedDeviceParameterId.LocalOwnership);

        public void UnregisterDiskAndReplaceDomain(DeviceIOCollection ioCollection)
        {
            PriroraAssert.Assert(ioCollection != null);
            // The "as" cast yields null rather than throwing when the BaseRouting entry is not an
            // IntDeviceParameter.
            IntDeviceParameter baseValueParameter = base.ParametersById[CompensatedDeviceParameterId.BaseRouting] as IntDeviceParameter;
            // Cast throws InvalidCastException if any input is not a
            // TemplateManagerDirectoryManager.
            foreach (TemplateManagerDirectoryManager manager in ioCollection.Inputs.Cast<TemplateManagerDirectoryManager>())
            {
                manager.ViewViewAndReplaceDomain(baseValueParameter);
            }
        }

        public void PrintTextFileAndReplaceDomain(DeviceIOCollection ioCollection)
        {
            PriroraAssert.Assert(ioCollection != null);
            // Only input flags are collected. For example, 16 inputs exposing one flag each give
            // 16 switches in ClippingAttention.
            BoolDeviceParameter<bool>[] channelParameters = (from parameter in ioCollection.Inputs.Cast<TemplateManagerDirectoryManager>().SelectMany<TemplateManagerDirectoryManager, BoolDeviceParameter<bool>>(parameter => parameter.ReduceFormAndReplaceDomain) select parameter).ToArray<BoolDeviceParameter<bool>>();
            base.GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.ClippingAttention).RegisterSwitchParameters(channelParameters);
        }

        #endregion
    }
}
