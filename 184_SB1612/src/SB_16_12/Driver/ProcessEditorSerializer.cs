using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

// Driver
using PRIRORA.SB_16_12.Driver;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

// IODevice
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;

// DanteDotNet
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.WelveZo.Ownership;

// SolraLor
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

//  Network Types
using PRIRORA.NetworkTypes.IODevice;

// SB_16_12
using PRIRORA.SB_16_12;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo;

namespace SB_16_12.Driver
{
    /// <summary>
    /// Driver for the SB 16.12 device.
    /// </summary>
    [SB_16_12_Specification(16, 8, 0, 0, 4, 4, 2, ImplementsRenraTroProtocol = true)]
    [DeviceClassification("SB 16.12", false), PRIRORA.SB_16_12.Annotations.DeviceContracts]
    internal sealed class ProcessEditorSerializer : ToolbarSiteEditorSerializer<DeviceParameterId>
    { 
        private DeviceIOCollection digitalIoCollection;
        private RoutingDevice routingDevice;
        private DeviceSampleRateHandler routingDeviceStatusHandler;

        #region Ctor/Dispose
        /// <summary>  
        /// Construct a new instance of type <see cref="ProcessEditorSerializer"/>.
        /// </summary>  
        /// <param name="host">The parent <see cref="IHostsDevices"/>.</param>
        /// <param name="indexOnHost">The 0 based index of the device on the <paramref name="host"/>.</param>         
        public ProcessEditorSerializer(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
        }         
        #endregion 
        
        #region Trace
        private static readonly SeverityTraceSource DriverTrace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_A_DeviceDriver");
        private static readonly SeverityTraceSource DriverInfoTrace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_A_DeviceDriver(info)", SourceLevels.Information);
        #endregion
        
        #region Abstract Members
        /// <summary>
        /// Gets the trace source for the driver.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                return DriverTrace;
            }
        }

        /// <summary>
        /// Gets the information trace source for the driver.
        /// </summary>
        public override SeverityTraceSource InfoTrace
        {
            get
            {
                return DriverInfoTrace;
            }
        }

        /// <summary>
        /// Gets the device parameter that clears attention on all inputs.
        /// </summary>
        public override DeviceParameter GetClearAllAttentionDeviceParameter()
        {
            // The same AllInputsClear parameter has the input peak indication switches registered
            // with it in RegisterMaximumPathlenRelatedData.
            return GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.AllInputsClear);
        }

        /// <summary>
        /// Gets a new instance of <see cref="AudioDeviceIOBuilder"/>.
        /// </summary>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new DockingPaneSetEditorSerializer();                        
        }

        /// <see cref="DeviceDriverBase.HandleRoutingDeviceChanged"/>
        protected override void HandleRoutingDeviceChanged()
        {
            // Detach from the previous handler before taking the new one, so a replaced routing
            // device never keeps raising status events into this driver and repeated changes never
            // subscribe twice.
            if(this.routingDeviceStatusHandler != null)
            {
                this.routingDeviceStatusHandler.StatusChanged -= this.RoutingDevice_StatusChanged;
            }

            // With no routing device host, the fields keep their previous values and the handler
            // detached above is subscribed again just below.
            if(this.DanteRoutingDeviceHost != null)
            {
                this.routingDevice = this.DanteRoutingDeviceHost.RoutingDevice;
                this.routingDeviceStatusHandler = this.DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }

            // Subscribe only after the handler field points at the current routing device's
            // sample-rate handler.
            if(this.routingDeviceStatusHandler != null)
            {
                this.routingDeviceStatusHandler.StatusChanged += this.RoutingDevice_StatusChanged;
            }

            // ReSharper disable once RedundantBaseQualifier
            base.HandleRoutingDeviceChanged();
        }

        private void RoutingDevice_StatusChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds and registers the components that expose the Input and Output data for the device.
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // ReSharper disable once RedundantBaseQualifier
            base.BuildAndRegisterIO(netHost);

            // The collection must be stored before RegisterControlRelatedData runs, since that
            // method and the mode change handler read the field rather than a parameter.
            this.digitalIoCollection = GetDeviceIOCollection(SubHostId.DigitalInputs);

            RegisterDigitalDelayParameters(this.digitalIoCollection);
            RegisterMaximumPathlenRelatedData(this.digitalIoCollection);

            RegisterControlRelatedData();

            RegisterMaxInputChannelsParameter(this.digitalIoCollection);

            // The builders are replaced only after all parameter links above are in place.
            WindowDesignerEditorSerializer.ReplaceBuilder(this, DomainId.One);
            WindowDesignerEditorSerializer.ReplaceBuilder(this, DomainId.Three);                
        }

        /// <summary>
        /// Gets the local ownership state device parameter.
        /// </summary>
        protected override LocalOwnershipStateDeviceParameter ToggleProcessAndReplaceBuilder()
        {
            return GetDeviceParameter<LocalOwnershipStateDeviceParameter>(DeviceParameterId.GotoOwnershipLocal);
        }

        /// <summary>
        /// Registers the shared input channel parameter with each digital input channel.
        /// </summary>
        /// <param name="ioCollection"> The digital input collection. </param>
        public void RegisterDigitalDelayParameters(DeviceIOCollection ioCollection)
        {
            PriroraAssert.Assert(ioCollection != null);
           
            // The as cast yields null if the parameter is not an IntDeviceParameter, and that null
            // is handed on to every input.
            var overloadDelayAndSignalPeakHoldParam = this.ParametersById[DeviceParameterId.BlockDeactivateTimeAndAmbient] as IntDeviceParameter;
                    
            foreach (var dsp in ioCollection.Inputs.Cast<ToolbarEditorEditorSerializer>())
            {
                dsp.EditXmlFileAndReplaceBuilder(overloadDelayAndSignalPeakHoldParam);      
            }
        }

        /// <summary> 
        /// Registers the input peak switch parameters. 
        /// </summary>
        /// <param name="ioCollection"> The digital input collection. </param> 
        private void RegisterMaximumPathlenRelatedData(DeviceIOCollection ioCollection)
        {
            PriroraAssert.Assert(ioCollection != null);
            // One peak indication switch per digital input, flattened into a single array so that
            // the same parameters feed both the clear-all switch and the overload LED.
            BoolDeviceParameter<bool>[] analoguePeakParameters = new IEnumerable<BoolDeviceParameter<bool>>[] { ioCollection.Inputs.Cast<ToolbarEditorEditorSerializer>().Select(l => ((DanteDeviceIO<AnalogueInputParameterId>)l).GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.PeakIndication)), }.Flatten().ToArray();
            var switchParam = GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.AllInputsClear);
            // The clear-all switch and the overload OR share this array, so both always cover the
            // same set of inputs.
            switchParam.RegisterSwitchParameters(analoguePeakParameters);
            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.InputChannelOverloadLed).RegisterSwitchParameters(analoguePeakParameters);
        }

        private void RegisterControlRelatedData()
        {
            PriroraAssert.Assert(this.digitalIoCollection != null);

            // Register once now so the peak-hold parameter is populated before any input mode
            // change fires.
            RegisterPeakholdClippingMetersParameters();

            // One input mode parameter per digital input; each cast to DanteDeviceIO fails if an
            // input is of another type.
            AnalogueInputModeDeviceParameter[] peakholdParameters = new[] { from dsp in this.digitalIoCollection.Inputs.Cast<ToolbarEditorEditorSerializer>() select ((DanteDeviceIO<AnalogueInputParameterId>)dsp).GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.InputMode), }.Flatten().ToArray();
            
            // Subscribe to parameter value updated for each input mode parameter.
            foreach (var parameter in peakholdParameters)
            {
                // Each input mode change re-registers the peak-hold switch set, because the
                // parameters an input exposes through ClearContextAndReplaceBuilder can depend on
                // its mode.
                parameter.ValueUpdated += this.ShowMbitUpdatesUserInterfaceParameter;
            }            
        }
        
        private void ShowMbitUpdatesUserInterfaceParameter(object sender, EventArgs e)
        {
            RegisterPeakholdClippingMetersParameters();
        }
        
        /// <summary>
        /// (Re-)Register the gain compensation reset parameters.
        /// </summary>
        private void RegisterPeakholdClippingMetersParameters()
        {
            // Rebuilt from the current inputs on every call, so the set always matches each
            // channel's present clear parameters.
            var collection = new [] {
                from dsp in this.digitalIoCollection.Inputs.Cast<ToolbarEditorEditorSerializer>() select dsp.ClearContextAndReplaceBuilder,
            }.Flatten().ToArray();
            var peakHoldParam = GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.MaximumSignalLED);
            // Deregister first so that re-registering after an input mode change replaces the
            // switch list instead of adding duplicates.
            peakHoldParam.DeregisterAllSwitchParameters();
            peakHoldParam.RegisterSwitchParameters(collection);            
        }

        /// <summary>
        /// Configures the maximum channel indication from the inputs and the output overload flags.
        /// </summary>
        /// <param name="ioCollection"> The digital input collection. </param>
        public void RegisterMaxInputChannelsParameter(DeviceIOCollection ioCollection)
        {
            // The OR combines every input's switch parameters with each output's overload flag, so
            // any one of them set raises the maximum channel indication.
            var wordClockAndOtherInputSwitchParameters = new IEnumerable<BoolDeviceParameter<bool>>[] {
                    ioCollection.Inputs.Cast<ToolbarEditorEditorSerializer>().SelectMany(dsp => dsp.ClearEditorAndReplaceBuilder),
                    from outputChannel in ioCollection.Outputs.Cast<ViewStreamEditorSerializer>()
                    select ((AudioChannel<AnalogueOutputParameterId>)outputChannel).SignalOverloadFlagParameter,
                    }.Flatten().ToArray();
            
            var maxInputChannelOrParam = GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.ShowMaxChannelIndication);
            maxInputChannelOrParam.RegisterSwitchParameters(wordClockAndOtherInputSwitchParameters);           
        }
        #endregion
        /// <summary>
        /// Dispose of the current instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Unsubscribe only on explicit disposal; the base Dispose runs in finally even if
                // this step throws.
                if(disposing && this.routingDeviceStatusHandler != null)
                {
                    this.routingDeviceStatusHandler.StatusChanged -= this.RoutingDevice_StatusChanged;
                    // Clearing the field makes a later HandleRoutingDeviceChanged skip the detach
                    // step for this handler.
                    this.routingDeviceStatusHandler = null; 
                }
            }
            finally
            {
                // ReSharper disable once RedundantBaseQualifier
                base.Dispose(disposing);
            }
        }
                    
        #region SB_16_12_DeviceDriver_ProcessEditorSerializer
        #region Inner Types
        internal sealed class DirectoryConverterEditorSerializer : MethodStackEditorSerializer<ProcessEditorSerializer>
        {
            /// <summary>
            /// Initializes a new instance of type <see cref="DirectoryConverterEditorSerializer"/>.
            /// </summary>
            internal DirectoryConverterEditorSerializer(SB_16_12_A_DeviceClassification parent) : base(parent)
            {
            }

            /// <summary>
            /// Each call creates a new driver for the given host and 0 based index on it.
            /// </summary>
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new ProcessEditorSerializer(host, indexOnHost);
            }
        }
        #endregion
        #endregion
    }
}
