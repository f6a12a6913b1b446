/*
 * Builds the driver for the "SB 16.12" device and links its card's per-channel parameters into
 * device-level aggregate parameters. A nested factory creates the driver, and BuildAndRegisterIO
 * then wires it in a fixed order. It lets the base build the IO, caches the card's IO collection,
 * hands each input the base routing parameter, and registers attention, gain-compensated clipping
 * and clipping-attention switches. It also subscribes to input-mode changes so the
 * gain-compensated clipping set is rebuilt. Separately, it follows the routing host's sample-rate
 * handler, moving its event subscription whenever the routing device changes and dropping it on
 * dispose.
 */
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;

namespace SB_16_12.Driver
{
    [SB_16_12_SpecificationAttribute(0x10, 8, 0, 0, 4, 4, 2, ImplementsRenraTroProtocol=true), DeviceClassification("SB 16.12", false), DeviceContracts]
    internal sealed class BitmapContextDirectoryManager : SymbolEventArgsDirectoryManager<DeviceParameterId>
    {
        #region Fields

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_A_DeviceDriver");
        /// <summary>
        /// Shares the source name of the trace above with an "(info)" suffix and is created at
        /// Information level.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_A_DeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Card sub-host IO, cached in BuildAndRegisterIO; RegisterInputModeHandlers and the
        /// input-mode event handler read it, so it must be set before they run.
        /// </summary>
        private DeviceIOCollection cardIO;
        private RoutingDevice routingDevice;
        /// <summary>
        /// Handler whose StatusChanged event this driver is subscribed to;
        /// HandleRoutingDeviceChanged moves the subscription and Dispose removes it.
        /// </summary>
        private DeviceSampleRateHandler sampleRateHandler;

        #endregion

        #region Constructors

        public BitmapContextDirectoryManager(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        #endregion

        #region Properties

        public override SeverityTraceSource Trace => trace;

        public override SeverityTraceSource InfoTrace => infoTrace;

        internal sealed class DirectorySiteDirectoryManager : ActivityAttributeDirectoryManager<BitmapContextDirectoryManager>
        {
            internal DirectorySiteDirectoryManager(SB_16_12_A_DeviceClassification classification)
                : base(classification)
            {
            }

            /// <summary>
            /// Called by the base factory for each device found on a host at the given index.
            /// </summary>
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost) => 
                new BitmapContextDirectoryManager(host, indexOnHost);
        }

        #endregion

        #region Methods


        public override DeviceParameter GetClearAllAttentionDeviceParameter() => 
            this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.CancelAllAttention);

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder() => 
            new ServerDesignerDirectoryManager();

        protected override void HandleRoutingDeviceChanged()
        {
            // Detaches from the previous handler first, so a changed or repeated notification
            // never leaves a duplicate subscription. Removal with a new delegate works because
            // delegates compare equal by target and method.
            if (this.sampleRateHandler != null)
            {
                this.sampleRateHandler.StatusChanged -= new EventHandler(this.OnSampleRateStatusChanged);
            }
            if (this.DanteRoutingDeviceHost != null)
            {
                this.routingDevice = this.DanteRoutingDeviceHost.RoutingDevice;
                // The null-conditional yields a null handler when the host has no routing device,
                // and the subscription below then is skipped.
                this.sampleRateHandler = this.DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }
            if (this.sampleRateHandler != null)
            {
                this.sampleRateHandler.StatusChanged += new EventHandler(this.OnSampleRateStatusChanged);
            }
            // Runs the base handling last, after the local handler references are current.
            base.HandleRoutingDeviceChanged();
        }

        private void OnSampleRateStatusChanged(object sender, EventArgs e)
        {
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base builds the IO collections first; the lookup on the next line depends on
            // them.
            base.BuildAndRegisterIO(netHost);
            // Caches the card IO before RegisterInputModeHandlers, which asserts that it is set.
            this.cardIO = base.GetDeviceIOCollection(SubHostId.Card);
            this.UnregisterDiskAndReplaceDomain(this.cardIO);
            this.RegisterAttentionSwitches(this.cardIO);
            this.RegisterInputModeHandlers();
            this.PrintTextFileAndReplaceDomain(this.cardIO);
            // Registers the device with both the RENSAVIA network and RENSAVIA bridge ownership domains.
            PluginManagerDirectoryManager.ReplaceDomain<BitmapContextDirectoryManager>(this, DomainId.RENSAVIA_Network);
            PluginManagerDirectoryManager.ReplaceDomain<BitmapContextDirectoryManager>(this, DomainId.RENSAVIA_Bridge);
        }

        protected override LocalOwnershipStateDeviceParameter UpdateOutlineAndReplaceDomain() => 
            base.GetDeviceParameter<LocalOwnershipStateDeviceParameter>(DeviceParameterId.LocalOwnership);

        public void UnregisterDiskAndReplaceDomain(DeviceIOCollection ioCollection)
        {
            PriroraAssert.Assert(ioCollection != null);
            // The "as" cast gives null rather than throwing if the BaseRouting entry is not an
            // IntDeviceParameter, and that null is what each input receives.
            IntDeviceParameter baseValueParameter = base.ParametersById[DeviceParameterId.BaseRouting] as IntDeviceParameter;
            // Cast throws InvalidCastException if any input is not a PaneListDirectoryManager.
            foreach (PaneListDirectoryManager manager in ioCollection.Inputs.Cast<PaneListDirectoryManager>())
            {
                manager.ViewViewAndReplaceDomain(baseValueParameter);
            }
        }

        private void RegisterAttentionSwitches(DeviceIOCollection ioCollection)
        {
            PriroraAssert.Assert(ioCollection != null);
            // Takes one Attention switch per input, in input order. The same array drives both
            // aggregates below, so the cancel-all switch and the OR cover the same channels.
            BoolDeviceParameter<bool>[] channelParameters = (from parameter in ioCollection.Inputs.Cast<PaneListDirectoryManager>() select parameter.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Attention)).ToArray<BoolDeviceParameter<bool>>();
            base.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.CancelAllAttention).RegisterSwitchParameters(channelParameters);
            base.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.Attention).RegisterSwitchParameters(channelParameters);
        }

        private void RegisterInputModeHandlers()
        {
            PriroraAssert.Assert(this.cardIO != null);
            // Populates the clipping aggregate once now, because the subscriptions below only fire
            // on later mode changes.
            this.UpdateGainCompensatedClippingSwitches();
            foreach (AnalogueInputModeDeviceParameter inputModeParameter in (from parameter in this.cardIO.Inputs.Cast<PaneListDirectoryManager>() select parameter.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.InputMode)).ToArray<AnalogueInputModeDeviceParameter>())
            {
                // Each input-mode change triggers a full rebuild of the gain-compensated clipping
                // set.
                inputModeParameter.ValueUpdated += new EventHandler<ParameterValueUpdatedEventArgs<AnalogueInputMode>>(this.OnInputModeUpdated);
            }
        }

        private void OnInputModeUpdated(object sender, EventArgs e) => 
            this.UpdateGainCompensatedClippingSwitches();

        private void UpdateGainCompensatedClippingSwitches()
        {
            // Re-reads each input's parameter on every call, so it picks up whatever object that
            // property returns after a mode change.
            ResetGainCompensationDeviceParameter[] resetParameters = (from parameter in this.cardIO.Inputs.Cast<PaneListDirectoryManager>() select parameter.IncreaseBuilderAndReplaceDomain).ToArray<ResetGainCompensationDeviceParameter>();
            MultiSwitchStateDeviceParameter deviceParameter = base.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.GainCompensatedClipping);
            // Clears the old registrations before adding the new ones, so repeated rebuilds do not
            // pile up entries. With 16 inputs, the aggregate holds 16 switches after every call.
            deviceParameter.DeregisterAllSwitchParameters();
            BoolDeviceParameter<bool>[] channelParameters = resetParameters;
            deviceParameter.RegisterSwitchParameters(channelParameters);
        }

        public void PrintTextFileAndReplaceDomain(DeviceIOCollection ioCollection)
        {
            // Flattens every input's flag sequence and appends one overload flag per output. For
            // example, 2 inputs with 2 flags each and 3 outputs give 2+2+3 = 7 switches, all
            // feeding ClippingAttention.
            BoolDeviceParameter<bool>[] channelParameters = (from parameter in ioCollection.Inputs.Cast<PaneListDirectoryManager>().SelectMany<PaneListDirectoryManager, BoolDeviceParameter<bool>>(parameter => parameter.ReduceFormAndReplaceDomain) select parameter).Concat<BoolDeviceParameter<bool>>((from parameter in ioCollection.Outputs.Cast<DockingPaneStackDirectoryManager>() select parameter.SignalOverloadFlagParameter)).ToArray<BoolDeviceParameter<bool>>();
            base.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.ClippingAttention).RegisterSwitchParameters(channelParameters);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Unsubscribes only on explicit disposal; clearing the field keeps a later call
                // from detaching twice.
                if (disposing && (this.sampleRateHandler != null))
                {
                    this.sampleRateHandler.StatusChanged -= new EventHandler(this.OnSampleRateStatusChanged);
                    this.sampleRateHandler = null;
                }
            }
            finally
            {
                // The finally block lets base disposal run even if unsubscribing throws.
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
