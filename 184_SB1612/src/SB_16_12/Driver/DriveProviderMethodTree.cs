using System;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolteRen;
using PRIRORA.SolteRen.StaticRouting;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Audio;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Messages;
using PRIRORA.SolraLor.Packages;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Protocol;
using PRIRORA.Severity;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Audio;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Protocol;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    ///   <para>
    ///   Device driver for the SB 16.12 device.
    ///</para>
    /// </summary>
    [SB_16_12_Specification(16 /* max audio output channel count */, 8 /* max audio output bundle count */, 0 /* max protocol channel count */,
      0 /* max clock frequency */, 4 /* static routing ownership slots */, 4 /* static routing transmit device count */, 
      2 /* static routing sample rate device count */,
                         ImplementsRenraTroProtocol = true)]
    [DeviceClassification("SB 16.12", false)]
    [DeviceContracts]
    internal sealed class DriveProviderMethodTree : ServerDictionaryMethodTree<DeviceParameterId>
    {
        #region Instance Data
        private DeviceIOCollection deviceIOCollection;
        private RoutingDevice routingDevice;
        private DeviceSampleRateHandler sampleRateHandler;
        #endregion

        #region Class Data
        /// <summary>
        /// Trace sources are static, so every driver instance of this model writes to the same two
        /// sources. The property getters return them without touching the device itself.
        /// </summary>
        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_A_DeviceDriver");
        private static readonly SeverityTraceSource InfoSeverity = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_A_DeviceDriver(info)", System.Diagnostics.SourceLevels.Information);
        #endregion

        #region Construction

        /// <summary>
        ///         Initializes a new instance of the <see cref="DriveProviderMethodTree"/> class.
        ///       </summary>
        ///
        /// <param name="host">   The device host.</param>
        /// <param name="indexOnHost">       The device index.</param>
        public DriveProviderMethodTree(IHostsDevices host, ushort indexOnHost)
          : base(host, indexOnHost)
        {}
        #endregion

        #region DriverBase Overrides

        /// <summary>
        /// Gets the severity trace source used by this device.
        /// <note>
        /// Should <b>not</b> be hosted on the device itself as this
        /// property could be get and set by another thread.
        /// </note>
        /// </summary>
        /// <value>
        /// The trace source.
        /// </value>
        public override SeverityTraceSource Trace
        {
            get { return Severity; }
        }

        /// <summary>
        /// Gets the information level severity trace source used by this device.
        /// <note>
        /// Should not be hosted on the device itself.
        /// </note>
        /// </summary>
        /// <value>
        /// The trace source.
        /// </value>
        public override SeverityTraceSource InfoTrace
        {
            get { return InfoSeverity; }
        }

        /// <summary>
        /// Gets a audio device builder.
        /// Called by Device constructor.
        /// </summary>
        /// <returns>
        /// A reference to the IO driver builder.
        /// </returns>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            // Called from the device constructor, so the builder is chosen before any IO exists.
            // The inputs it builds are later cast to MethodStackMethodTree, so it has to produce
            // that type or the casts throw.
            return new RegistrySerializerMethodTree();
        }
        #endregion

        #region DeviceDriverBase Overrides

        /// <summary>
        ///         Handle routing device changed. Moves the sample rate status subscription
        ///         to the sample rate handler of the current routing device.
        ///       </summary>
        protected override void HandleRoutingDeviceChanged()
        {
            // The handler is detached from the previous routing device before the new one is read,
            // so a device change never leaves two subscriptions running at once.
            if (sampleRateHandler != null)
            {
                sampleRateHandler.StatusChanged -= HandleSampleRateStatusChanged;
            }

            // If no routing device host is present, routingDevice and sampleRateHandler keep their
            // old values. The handler is then attached again to that same handler it was just
            // removed from, which leaves exactly one subscription.
            if (DanteRoutingDeviceHost != null)
            {
                routingDevice = DanteRoutingDeviceHost.RoutingDevice;
                sampleRateHandler = DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }

            if (sampleRateHandler != null)
            {
                sampleRateHandler.StatusChanged += HandleSampleRateStatusChanged;
            }
            
            // The base call runs only after the subscription has moved, so base logic triggered by
            // the change already sees the current handler.
            base.HandleRoutingDeviceChanged();
        }

        /// <summary>
        /// Handles sample rate status changed events from the static routing sample rate handler.
        /// </summary>
        /// 
        /// <param name="sender">   Source for the event.</param>
        /// <param name="e">         Event information to send to registered event handlers.</param>
        private void HandleSampleRateStatusChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Creates root level io point containers that delegate to netHost. The containers
        /// are root in the sense that they have no parent IO point container, but each has
        /// an element collection containing various elements. Elements that connect to point containers are also created,
        /// by calling DanteDevice.IO.BuildAndRegisterIO(netHost) for each point container.
        /// The element types depend on the specification of the Device.
        /// Called by DanteDevice constructor.
        /// </summary>
        ///
        /// <param name="netHost">   The net host.</param>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base call has to run first because it creates the IO collections and parameters
            // that every following step reads.
            base.BuildAndRegisterIO(netHost);

            // The field is set before HookParameterUpdates and RegisterCompensationParameters run.
            // Both read the field rather than a parameter and assert that it is not null.
            deviceIOCollection = GetDeviceIOCollection(SubHostId.OutputDeviceIOCollection);
            SplitToolbarAndPublishLine(deviceIOCollection);
            RegisterMuteParameters(deviceIOCollection);
            // The mode handlers are attached only after the initial compensation registration. Any
            // later input mode change then rebuilds the compensation set.
            HookParameterUpdates();
            ResolveDirectoryAndPublishLine(deviceIOCollection);

            // Model and user name are published after the IO links are in place.
            this.PublishLine(DomainId.ModelId);
            this.PublishLine(DomainId.UserDeviceName);
        }
        #endregion

        #region SB_16_12_A_DeviceDriver Overrides
        ///
        /// <summary>
        /// Gets the parameter containing the ownership state.
        /// </summary>
        /// <returns>
        ///         The device parameter.
        ///       </returns>
        /// 
        protected override LocalOwnershipStateDeviceParameter DisableAspectAndPublishLine()
        {
            // Ownership state is looked up by id from the parameters the base built. It is not
            // created here.
            return GetDeviceParameter<LocalOwnershipStateDeviceParameter>(DeviceParameterId.DeviceLocalOwnershipState);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Connect aggregate parameter to toolbar if aggregate has one.
        /// </summary>
        ///
        /// <param name="deviceIOCollection">   The device IO collection.</param>
        public void SplitToolbarAndPublishLine(DeviceIOCollection deviceIOCollection)
        {
            // The collection is passed in even though the field holds the same value, so the
            // method also works when the field has not been set.
            PriroraAssert.Assert(null != deviceIOCollection);

            // The "as" cast yields null when the parameter is not an IntDeviceParameter. That null
            // is passed to every input unchanged.
            var aggregateFormatParameter = ParametersById[DeviceParameterId.FormatStackedSamples] as IntDeviceParameter;

            foreach (var input in deviceIOCollection.Inputs.Cast<MethodStackMethodTree>())
            {
                input.DeploySelectionAndPublishLine(aggregateFormatParameter);
            }
        }

        /// <summary>
        /// Adds the inputs' mute parameters to the mute mask and logical or parameters.
        /// </summary>
        ///
        /// <param name="deviceIOCollection">   The device IO collection.</param>
        private void RegisterMuteParameters(DeviceIOCollection deviceIOCollection)
        {
            PriroraAssert.Assert(null != deviceIOCollection);

            // Mute state
            var muteParameters = Enumerables.Flatten<BoolDeviceParameter<bool>>(deviceIOCollection.Inputs.Cast<MethodStackMethodTree>().Select(h => h.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Mute))).ToArray();
            // Registration happens once, at build time. Inputs added later are not included.
            GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.DisconnectMask).RegisterSwitchParameters(muteParameters);
            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.MuteState).RegisterSwitchParameters(muteParameters);
        }

        /// <summary>
        /// Hook parameter update events.
        /// </summary>
        private void HookParameterUpdates()
        {
            PriroraAssert.Assert(null != deviceIOCollection);

            RegisterCompensationParameters();

            // Each input may give several mode parameters; Flatten merges them into one list.
            // Subscribing to every one of them means a change on any input triggers a rebuild.
            var toolbarInputModeParameters = Enumerables.Flatten(deviceIOCollection.Inputs.Cast<MethodStackMethodTree>().Select(h => h.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.InputMode))).ToArray();

            foreach (var ipm in toolbarInputModeParameters)
            {
                // This is never unsubscribed here. Each handler keeps the driver alive for as long
                // as the parameter lives.
                ipm.ValueUpdated += HandleInputModeUpdated;
            }
        }

        /// <summary>
        /// Handler responds to any of the input mode prameters being updated
        /// by updating the compensation parameters.
        /// </summary>
        ///
        /// <param name="sender">   The device parameter that holds this value.</param>
        /// <param name="e">       The parameter event record.</param>
        private void HandleInputModeUpdated(object sender, EventArgs e)
        {
          // Every mode change redoes the full registration rather than an incremental one, because
          // the set of compensation switches may depend on the mode.
          RegisterCompensationParameters();
        }

        /// <summary>
        /// Configure parameters to listen to compensation parameters.
        /// Clear existing ones first in case any have been (spuriously) registered in the past.
        /// </summary>
        private void RegisterCompensationParameters()
        {
            var muteCompParameters = Enumerables.Flatten(deviceIOCollection.Inputs.Cast<MethodStackMethodTree>().Select(h => h.ExtractGroupAndPublishLine /* MuteCompensation */)).ToArray();

            // The compensation switches are collected under the ClockSources id. That id is used
            // as it stands.
            var gp = GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.ClockSources);

            // Deregistering all first keeps repeated calls from piling up duplicates. Without it,
            // each mode change would register the same switches again.
            gp.DeregisterAllSwitchParameters();
            gp.RegisterSwitchParameters(muteCompParameters);
          }

        /// <summary>
        /// Adds the inputs' disable parameters and the outputs' signal overload flags to the disable state parameter.
        /// </summary>
        ///
        /// <param name="deviceIOCollection">   The device IO collection.</param>
        public void ResolveDirectoryAndPublishLine(DeviceIOCollection deviceIOCollection)
        {
            // Disable state
            var disableParameters = Enumerables.Flatten<BoolDeviceParameter<bool>>(
                                                    deviceIOCollection.Inputs.Cast<MethodStackMethodTree>().
                                                                       SelectMany(i => i.CloseStubAndPublishLine),
                                                    deviceIOCollection.Outputs.Cast<DockingPaneTableMethodTree>().
                                                                       Select(o => o.SignalOverloadFlagParameter)).
                                                    ToArray();

            // Unlike the compensation set this is not cleared first. It must run only once per
            // build.
            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.DisableState).RegisterSwitchParameters(disableParameters);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the Device and optionally releases
        /// the managed resources.
        /// </summary>
        ///
        /// <param name="disposing">   true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only the sample rate subscription is undone here. The input mode ValueUpdated
                // handlers stay attached.
                if (disposing)
                {
                    if (sampleRateHandler != null)
                    {
                        sampleRateHandler.StatusChanged -= HandleSampleRateStatusChanged;
                        // Setting the field to null keeps a later HandleRoutingDeviceChanged from
                        // removing the handler twice. It also stops that handler from being
                        // reattached to a disposed driver's old source.
                        sampleRateHandler = null;
                    }
                }
            }
            finally
            {
                // The base dispose runs in finally, so it still happens if the unsubscribe throws.
                base.Dispose(disposing);
            }
        }
        #endregion

        /// <summary>
        ///  A driver factory for the SB 16.12 device.
        /// </summary>
        internal sealed class DomainOptionsMethodTree : ActivityEditorMethodTree<DriveProviderMethodTree>
        {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the factory for the given
        /// SB_16_12_A_DeviceClassification.
        /// </summary>
        internal DomainOptionsMethodTree(SB_16_12_A_DeviceClassification classification)
            : base(classification)
        {}
        #endregion

        #region ActivityEditorMethodTree Overrides
        /// <summary>
        /// Creates a new DriveProviderMethodTree object.
        /// This function can be overridden in derived classes to allow specification of a derived driver.
        /// </summary>
        ///
        /// <param name="host">        The host.</param>
        /// <param name="indexOnHost"> Zero-based index of the on host.</param>
        ///
        /// <returns>
        /// A reference to a new device object.
        /// </returns>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
        {
            // Each call creates a separate driver for the given host index. The factory keeps no
            // reference to it.
            return new DriveProviderMethodTree(host, indexOnHost);
        }
        #endregion
      }
    }
}
