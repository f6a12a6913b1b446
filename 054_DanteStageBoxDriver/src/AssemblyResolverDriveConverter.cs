using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using DomainId = PRIRORA.WelveZo.Ownership.DomainId;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Base class for the Dante stage box device drivers
    /// </summary>
    internal abstract class AssemblyResolverDriveConverter : DirectoryLoaderDriveConverter, IProvidesAnalogueGainConditioning, IHasRecalibrateAllParameter
    {
        #region Private Members

        
        /// <summary>
        /// The device's input and output channels
        /// </summary>
        private DeviceIOCollection deviceIO;

        /// <summary>
        /// Further parameters that are attached to the runtime with the device
        /// </summary>
        private List<DeviceParameter> additionalParameters;

        private IBuildsRenraTroDeviceParameters conMonParametersBuilder;

        /// <summary>
        /// Store for parameters that we generate
        /// </summary>
        private EnumeratedParametersCollection<DeviceParameterId> deviceParameters;

        private LogicalOrDeviceParameter settingsChanged;

        private LogicalOrDeviceParameter signalActivity;

        private MultiSwitchStateDeviceParameter clearAllAttention;

        private MultiSwitchStateDeviceParameter recalibrateAll;

        private MultiSwitchStateDeviceParameter clipping;

        private IntDeviceParameter operatingLevel;

        private SwitchDeviceParameter autoPadEnable;

        private LocalOwnershipStateDeviceParameter localOwnership;

        #endregion

        private OwnershipMacroDeviceParameter configOwnershipMacro1;

        private OwnershipMacroDeviceParameter configOwnershipMacro2;

        private OwnershipMacroDeviceParameter configOwnershipMacro3;

        private OwnershipMacroDeviceParameter danteOwnershipMacro1;

        private OwnershipMacroDeviceParameter danteOwnershipMacro2;

        private OwnershipMacroDeviceParameter danteOwnershipMacro3;

        protected AssemblyResolverDriveConverter(DeviceDriverConstructionArgs args, DanteChannelRanges channelRanges) : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);

            PriroraAssert.Assert(channelRanges != null);
        }

        /// <summary>
        /// The local ownership state parameter for this device
        /// </summary>
        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter
        {
            get { return localOwnership; }
        }

        /// <summary>
        /// Range-limited device parameter representing the device's operating level
        /// in dBFS
        /// </summary>
        public IntDeviceParameter OperatingLevel
        {
            get { return operatingLevel; }
        }

        public SwitchDeviceParameter AutoPadEnable
        {
            get { return autoPadEnable; }
        }

        public MultiSwitchStateDeviceParameter RecalibrateAllParameter
        {
            get { return recalibrateAll;}
        }

        public override DeviceParameter GetClearAllAttentionDeviceParameter()
        {
            return clearAllAttention;
        }

        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            // GPI counts come from the device specification attribute on the concrete driver
            // class, not from constants here.
            return new ResourceQueueDriveConverter() {InputCount = DeviceSpecificationAttribute.GetValue<ushort>(this, spec => spec.GpiInputCount), 
                                                 OutputCount = DeviceSpecificationAttribute.GetValue<ushort>(this, spec => spec.GpiOutputCount)};
        }

        /// <summary>
        /// Return a builder of diagnostic events
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new AssemblyListDriveConverter();
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder ()
        {
            return conMonParametersBuilder;
        }

        protected override void HandleBuiltAndRegisteredIO()
        {
            // Casts every input to PluginOptionsDriveConverter, so an input of any other type
            // throws InvalidCastException. This runs before the monitors below are attached to
            // input parameters.
            deviceIO.Inputs.Cast<PluginOptionsDriveConverter>().OrderResource(this);

            // The change monitor, analogue mode, overload and clipping wiring all read deviceIO.
            // BuildIOParameters must therefore have run before this method.
            AttachChangeMonitor();

            AttachAnalogueInputModeParameters();
            OrderIconAndAddCommand(deviceIO);
            AttachPartitionAndAddCommand(deviceIO);

            // WhereNotNull drops macro fields that were never created. A model with fewer than
            // three macros registers only those it has, and an empty array is passed when it has
            // none.
            var configMacros = (new[] {configOwnershipMacro1, configOwnershipMacro2, configOwnershipMacro3}).WhereNotNull().ToArray();
            AddinDesignerDriveConverter.OrderResource(this, configMacros, DomainId.HiQnetConfiguration);

            var danteMacros = (new[] {danteOwnershipMacro1, danteOwnershipMacro2, danteOwnershipMacro3}).WhereNotNull().ToArray();
            // Dante macros are registered under their own domain, separately from the
            // configuration macros above.
            AddinDesignerDriveConverter.OrderResource(this, danteMacros, DomainId.DanteInternal);

            // The base handler runs last, after every monitor and macro on this class has been
            // wired.
            base.HandleBuiltAndRegisteredIO();
        }

        protected override void BuildIOParameters()
        {
            // Assigned before base.BuildIOParameters so that later build steps see the secondary
            // sub-host's collection and not a null field.
            deviceIO = GetDeviceIOCollection(SubHostId.Secondary);
            base.BuildIOParameters();
        }

        public override Snapshot TakeSnapshotOfDeviceParameters()
        {
            // Returns null, rather than throwing, when the parameter store has not been created.
            return deviceParameters?.TakeSnapshotOfParameters();
        }

        protected override void ApplySnapshotToDeviceParameters(Snapshot snapshot)
        {
            // With no parameter store the snapshot is silently ignored. Parameters are applied in
            // the order OrderForSnapshotRecall gives, not in collection order.
            deviceParameters?.OrderForSnapshotRecall().ApplySnapshot(snapshot);
        }


        /// <summary>
        /// There is one monitor that should receive an alert in any circumstances
        /// that something has changed that the user might want to know about,
        /// e.g.:
        /// 
        /// * Changing source of one or more logic inputs
        /// * Changing source of one or more logic outputs
        /// * Changing GPI input or output mode
        /// * Changing analog input or digital output format
        /// </summary>
        private void AttachChangeMonitor()
        {
            // Generate a list of all the parameters that we want to monitor
            var monitored = Enumerables.Flatten(deviceIO.Inputs.Cast<ConfigInfoDriveConverter>().Select (input => input.SortPaneAndAddCommand),
                                            deviceIO.Outputs.Cast<SymbolTokenDriveConverter>().Select (output => output.SortPaneAndAddCommand)).ToArray();

            // The same array goes to both clear-attention and settings-changed, so clearing
            // attention covers exactly the parameters that raise a change.
            clearAllAttention.RegisterSwitchParameters(monitored);
            settingsChanged.RegisterSwitchParameters(monitored);
        }

        private void AttachAnalogueInputModeParameters()
        {
            // Registers once up front so that recalibrate-all works before any input mode has
            // changed.
            RefreshRecalibrateAllParameter();

            // Attach to the analogInputMode for all the analog input channels
            var inputModes = Enumerables.Flatten(deviceIO.Inputs.Cast<ConfigInfoDriveConverter>().Select(input => input.SearchDirectoryAndAddCommand)).ToArray();

            // Each element is cast to EnumDeviceParameter<AnalogueInputMode>; an element of
            // another type throws.
            foreach (EnumDeviceParameter<AnalogueInputMode> inputMode in inputModes)
            {
                // The handler stays subscribed for the life of the device, and each update
                // rebuilds the whole registration.
                inputMode.ValueUpdated += OnAnalogueInputModeUpdated;
            }
        }

        private void OnAnalogueInputModeUpdated(object sender, EventArgs e)
        {
            RefreshRecalibrateAllParameter();
        }

        /// <summary>
        /// This method re-registers the gain compensation reset parameters
        /// of the inputs with the recalibrate all parameter.
        /// </summary>
        private void RefreshRecalibrateAllParameter()
        {
            // Rebuilt from every input, not just the one whose mode changed. Deregistering all
            // before registering keeps repeated refreshes from stacking duplicates.
            var resetParameters = Enumerables.Flatten(deviceIO.Inputs.Cast<ConfigInfoDriveConverter>().Select(input => input.CloneProcessAndAddCommand)).ToArray();

            //
            // detach the parameter from the monitor
            //
            recalibrateAll.DeregisterAllSwitchParameters();

            //
            // attach parameters to monitor here AND re-register monitor
            //
            recalibrateAll.RegisterSwitchParameters(resetParameters);
        }

        /// <summary>
        /// Attach to the input parameters and the output signal overload flags
        /// </summary>
        public void OrderIconAndAddCommand(DeviceIOCollection collection)
        {
            // Each input contributes any number of flags through SelectMany, while each output
            // contributes exactly one overload flag. Casting an output to AudioChannel throws if
            // it is not one.
            var flags = Enumerables.Flatten(collection.Inputs.Cast<ConfigInfoDriveConverter>().SelectMany (input => input.EnableProjectAndAddCommand),
                                        collection.Outputs.Cast<SymbolTokenDriveConverter>().Select (output => ((AudioChannel)output).SignalOverloadFlagParameter)).ToArray();

            signalActivity.RegisterSwitchParameters(flags);
        }

        /// <summary>
        /// Attach to the AudioChannel clipping parameters
        /// </summary>
        public void AttachPartitionAndAddCommand(DeviceIOCollection collection)
        {
            // Only input clipping flags are gathered; outputs add nothing to the clipping
            // parameter.
            var clippingFlags = collection.Inputs.Cast<ConfigInfoDriveConverter>().SelectMany(input => input.CloneMenuAndAddCommand).ToArray();

            clipping.RegisterSwitchParameters(clippingFlags);
        }

        /// <summary>
        /// Attaches this device's <paramref name="netHost">net-host</paramref> and
        /// parameters to the runtime.
        /// </summary>
        /// <param name="netHost"></param>
        protected override void AttachDeviceParameters(Host netHost)
        {
            // Base parameters are attached first, then the additional ones.
            base.AttachDeviceParameters(netHost);

            // Null entries in the list are skipped rather than attached.
            foreach (DeviceParameter parameter in additionalParameters.WhereNotNull())
            {
                AttachParameter(parameter);
            }
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new StreamFactoryDriveConverter();
        }

    }
}
