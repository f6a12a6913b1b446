/*
 * Device driver that, after the base class builds the IO, links device-level parameters to the
 * per-channel ones. It hands the input level mode to each input and feeds every input's
 * attenuation switch into two aggregates. It keeps a not-supported aggregate that is rebuilt
 * whenever an input's mode changes, and it ORs all input and output overload flags into one flag.
 * BuildAndRegisterIO caches the simulator IO collection in deviceIO before these steps, which read
 * it. HandleRoutingDeviceChanged moves the sample-rate status subscription to the current routing
 * device's handler, Dispose removes it, and the nested Factory creates a new driver per host and
 * index.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.TempestDante.IODevice;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.SolraLor.Domains;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;


namespace SB_16_12.Driver
{
    [SB_16_12_Specification(16, 8, 0, 0, 4, 4, 2, ImplementsRenraTroProtocol = true)]
    [DeviceContracts]
    [DeviceClassification("SB 16.12", false)]
    internal sealed class SB_16_12_A_DeviceDriver : ProcessDesignerGroupAttribute<DeviceParameterId>
    {
    
        public SB_16_12_A_DeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }
    
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_A_DeviceDriver");
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_A_DeviceDriver(info)", SourceLevels.Information);
    
        public override SeverityTraceSource Trace
        {
            get { return SB_16_12_A_DeviceDriver.trace; }
        }
    
        public override SeverityTraceSource InfoTrace
        {
            get { return SB_16_12_A_DeviceDriver.infoTrace; }
        }
    
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new CommandEventArgsGroupAttribute();
        }
    
        #region device change
        
        /// <summary>
        /// Unsubscribes from the old handler before replacing it, so this driver holds at most one
        /// subscription on a handler. When the host is null, the cached device and handler are kept
        /// and the same handler is subscribed again.
        /// </summary>
        protected override void HandleRoutingDeviceChanged()
        {
            if (sampleRateHandler != null)
            {
                sampleRateHandler.StatusChanged -= this.OnSampleRateStatusChanged;
            }
    
            if (DanteRoutingDeviceHost != null)
            {
                routingDevice = DanteRoutingDeviceHost.RoutingDevice;
                // The null-conditional gives a null handler when the host has no routing device,
                // and the check below then subscribes nothing.
                sampleRateHandler = DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }
    
            if (sampleRateHandler != null)
            {
                sampleRateHandler.StatusChanged += this.OnSampleRateStatusChanged;
            }

            base.HandleRoutingDeviceChanged();
        }
    
        private void OnSampleRateStatusChanged(object sender, EventArgs e)
        {
        }
        #endregion
    
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            
            // Read after the base call, which builds and registers the IO. It must be set before
            // RegisterChannelModeHandlers, which asserts it and whose flag rebuilds read it.
            deviceIO = GetDeviceIOCollection(SubHostId.Simulator);
    
            this.ConnectInputLevelMode(deviceIO);
            this.RegisterAttenuationSwitches(deviceIO);
            this.RegisterChannelModeHandlers();
            this.RegisterOverloadFlags(deviceIO);
    
            ImageResolverGroupAttribute.ClearServer(this, DomainId.InputTrackingParent); 
        }
    
        protected override LocalOwnershipStateDeviceParameter DisposeConditionAndClearServer()
        {
            // Returns the device's local ownership state parameter, looked up by id.
            return GetDeviceParameter<LocalOwnershipStateDeviceParameter>(DeviceParameterId.LocalOwnershipState);          
        }
    
        #region Parameter output logic
    
        /// <summary>
        /// Passes the device's input level mode parameter to every analogue input channel.
        /// </summary>
        public void ConnectInputLevelMode(DeviceIOCollection collection)
        {
            PriroraAssert.Assert(collection != null);
    
            // The as cast yields null if the parameter is not an IntDeviceParameter, and that null
            // is then passed to each input.
            var whenInputLevel = this.ParametersById[DeviceParameterId.InputLevelMode] as IntDeviceParameter;
    
            // Cast throws InvalidCastException if any input is not a
            // ConditionLoaderGroupAttribute.
            foreach (ConditionLoaderGroupAttribute input in collection.Inputs.Cast<ConditionLoaderGroupAttribute>())
            {
                input.SelectPathAndClearServer(whenInputLevel);
            }
        }
    
        private void RegisterAttenuationSwitches(DeviceIOCollection collection)
        {
            PriroraAssert.Assert(collection != null);
    
            // One attenuation switch per input, flattened into a single array so that both
            // aggregates below register the same switches in the same order.
            BoolDeviceParameter<bool>[] caseSelectorParameters =
                Enumerables.Flatten<BoolDeviceParameter<bool>>(
                    collection.Inputs.Cast<ConditionLoaderGroupAttribute>()
                    .Select(i => i.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Attenuation)))
                .ToArray();
    
            MultiSwitchStateDeviceParameter aggregatedMultiSwitchState = this.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.AggregatedInputAttenuationState);
            LogicalOrDeviceParameter aggregatedLogicalOr = this.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AggregatedInputAttenuation);
            
            aggregatedMultiSwitchState.RegisterSwitchParameters(caseSelectorParameters);
            aggregatedLogicalOr.RegisterSwitchParameters(caseSelectorParameters);
        }
        
        private void RegisterChannelModeHandlers()
        {
            PriroraAssert.Assert(deviceIO != null);
    
            // Called once before subscribing so the aggregate matches the inputs' current modes;
            // after that, each mode change rebuilds it.
            this.UpdateNotSupportedFlags();
    
            foreach (
                var channelModeParameter in
                    Enumerables.Flatten<AnalogueInputModeDeviceParameter>(
                        deviceIO.Inputs.Cast<ConditionLoaderGroupAttribute>()
                        .Select(i => i.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.InputMode)))
                    .ToArray()
            )
            {
                // A change to any input's mode parameter triggers a full rebuild of the
                // not-supported aggregate.
                channelModeParameter.ValueUpdated += this.OnChannelModeUpdated;
            }
        }
    
        private void OnChannelModeUpdated(object sender, EventArgs e)
        {
            this.UpdateNotSupportedFlags();
        }
    
        private void UpdateNotSupportedFlags()
        {
            var allNotSupportedFlags =
                Enumerables.Flatten<ResetGainCompensationDeviceParameter>(
                    deviceIO.Inputs.Cast<ConditionLoaderGroupAttribute>().Select(i => i.FreeQueueAndClearServer))
                .ToArray();
    
            var switchParameters =
                GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.NotSupportedFlags);
    
            // Clearing first makes each rebuild replace the registered set instead of adding the
            // same flags again.
            switchParameters.DeregisterAllSwitchParameters();
            switchParameters.RegisterSwitchParameters(allNotSupportedFlags);
        }
    
        public void RegisterOverloadFlags(DeviceIOCollection collection)
        {
            // Inputs may contribute several flags each through SelectMany, and outputs contribute
            // one signal overload flag each. All of them feed one logical OR.
            BoolDeviceParameter<bool>[] aggregateSources =
                Enumerables.Flatten<BoolDeviceParameter<bool>>(
                    collection.Inputs.Cast<ConditionLoaderGroupAttribute>().SelectMany(i => i.ClearNodeAndClearServer),
                    collection.Outputs.Cast<TeltanexFactoryGroupAttribute>().Select(o => o.SignalOverloadFlagParameter))
                .ToArray();
    
            this.GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.OverloadFlagAggregated).RegisterSwitchParameters(aggregateSources);
        }
        #endregion
    
        #region disposal
    
        protected override void Dispose(bool disposing)
        {
            // The finally block runs base.Dispose even if unsubscribing throws. The handler is
            // detached only when disposing, and clearing the field makes a later Dispose skip this
            // block.
            try
            {
                if (disposing && sampleRateHandler != null)
                {
                    sampleRateHandler.StatusChanged -= this.OnSampleRateStatusChanged;
                    sampleRateHandler = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    
        #region driver factory
    
        internal sealed class Factory : EditorAttributeGroupAttribute<SB_16_12_A_DeviceDriver>
        {
            //Specify Driver constraints by passing in subclass of SB_16_12_A_DeviceClassification
            internal Factory(SB_16_12_A_DeviceClassification classification)
                : base(classification)
            {
            }
    
            /// <summary>
            /// Returns a new driver on every call, bound to the given host and index.
            /// </summary>
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new SB_16_12_A_DeviceDriver(host, indexOnHost);
            }
        }
        #endregion
    
        #region member variable
        /// <summary>
        /// Assigned in BuildAndRegisterIO and read by the channel mode handlers and the
        /// not-supported rebuild.
        /// </summary>
        private DeviceIOCollection deviceIO;
        /// <summary>
        /// Taken from DanteRoutingDeviceHost on each routing device change.
        /// </summary>
        private RoutingDevice routingDevice;
        /// <summary>
        /// The handler currently subscribed to, detached on the next routing device change and in
        /// Dispose.
        /// </summary>
        private DeviceSampleRateHandler sampleRateHandler;
        #endregion
    }
}
