/*
 * Device driver for the SB 16.12 unit with analogue inputs and outputs, plus its factory. After
 * the base class builds the audio IO, BuildAndRegisterIO fetches the audio collection and wires
 * per-channel parameters into device-wide ones: the operating level goes into each input,
 * attention switches into a clear-all and an any-engaged parameter, gain-compensation resets into
 * RecalibrateAll, and overload flags into AnySignalClipped. The RecalibrateAll set is rebuilt
 * whenever an input's mode changes. Separately, the driver follows routing device changes to keep
 * a subscription to the current sample-rate handler, and drops it on disposal.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace SB_16_12.Driver
{
    [DeviceContracts]
    [SB_16_12_Specification(16, 8, 
        0, 0,
        4, 4, 2,
        ImplementsRenraTroProtocol = true)]
    [DeviceClassification("SB 16.12", false)]
    sealed class SB_16_12_A_DeviceDriver : OwnableDanteDeviceDriver<DeviceParameterId>
    {
        static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_A_DeviceDriver");
        static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_A_DeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Set in BuildAndRegisterIO; SubscribeToInputModes and RegisterGainCompensationResets read
        /// it, so they must not run before that assignment.
        /// </summary>
        DeviceIOCollection deviceIO;
        RoutingDevice routingDevice;
        DeviceSampleRateHandler sampleRateHandler;

        public SB_16_12_A_DeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        public override SeverityTraceSource Trace => trace;
        public override SeverityTraceSource InfoTrace => infoTrace;

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder() => new AnalogueIOBuilder();

        protected override void HandleRoutingDeviceChanged()
        {
            // Unsubscribing from the old handler first means the handler attached below is never
            // subscribed twice.
            if (sampleRateHandler != null) 
            {
                sampleRateHandler.StatusChanged -= OnSampleRateStatusChanged;
            }

            // With no host, routingDevice and sampleRateHandler keep their previous values, and
            // that same handler is subscribed again below.
            if (DanteRoutingDeviceHost != null) {
                routingDevice = DanteRoutingDeviceHost.RoutingDevice;
                // The null-conditional leaves sampleRateHandler null when the host has no routing
                // device, so nothing is subscribed.
                sampleRateHandler = DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }

            if (sampleRateHandler != null) 
            {
                sampleRateHandler.StatusChanged += OnSampleRateStatusChanged;
            }

            base.HandleRoutingDeviceChanged();
        }

        void OnSampleRateStatusChanged(object sender, EventArgs e) { }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base call builds the IO, so the collection fetched next is already populated.
            base.BuildAndRegisterIO(netHost);
            deviceIO = GetDeviceIOCollection(SubHostId.Audio);
            RegisterMutedInputsParameter(deviceIO);
            RegisterMuteSwitches(deviceIO);
            // Must follow the deviceIO assignment above, since SubscribeToInputModes asserts that
            // it is set.
            SubscribeToInputModes();
            RegisterOverloadFlags(deviceIO);

            // Ownership parameters are registered for the analogue and digital input channel
            // domains only.
            OwnershipParameters.Register(this, DomainId.AnalogueInputChannel);
            OwnershipParameters.Register(this, DomainId.DigitalInputChannel);
        }

        protected override LocalOwnershipStateDeviceParameter GetOwnershipStateParameter()
            => GetDeviceParameter<LocalOwnershipStateDeviceParameter>(DeviceParameterId.LocalOwnership);

        public void RegisterMutedInputsParameter(DeviceIOCollection collection)
        {
            PriroraAssert.Assert(collection != null);

            // as yields null if the OperatingLevel parameter is not an IntDeviceParameter, and
            // that null is then handed to every input. Cast throws InvalidCastException for any
            // input that is not an AnalogueInputChannelDriver.
            var returnValue = ParametersById[DeviceParameterId.OperatingLevel] as IntDeviceParameter;
            foreach(var input in collection.Inputs.Cast<AnalogueInputChannelDriver>())
            {
                input.ConfigureOutputCompensation(returnValue);
            }
        }

        void RegisterMuteSwitches(DeviceIOCollection collection)
        {
            PriroraAssert.Assert(collection != null);

            // One Attention switch per input. The same array feeds both aggregate parameters
            // below, so with four inputs each aggregate receives the same four switches.
            var returnValue = Enumerables.Flatten(new[] {collection.Inputs.Cast<AnalogueInputChannelDriver>()
                    .Select((input) => input.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Attention))
            }).ToArray<BoolDeviceParameter<bool>>();

            GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.AttentionClearAll).RegisterSwitchParameters(returnValue);
            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnyAttentionEngaged).RegisterSwitchParameters(returnValue);
        }
        void SubscribeToInputModes()
        {
            PriroraAssert.Assert(deviceIO != null);

            // Registers the current reset parameters once, before any mode change arrives.
            RegisterGainCompensationResets();

            foreach (var input in Enumerables.Flatten(new[] {deviceIO.Inputs.Cast<AnalogueInputChannelDriver>()
                .Select(x => x.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.Mode))
            }).ToArray())
            {
                // A mode change on any input rebuilds the whole RecalibrateAll registration, not
                // just that input's entry.
                input.ValueUpdated += OnInputModeUpdated;
            }
        }

        void OnInputModeUpdated(object sender, EventArgs e)
        {
            RegisterGainCompensationResets();
        }

        /// <summary>
        /// Reads each input's ResetGainCompensationParameter afresh, so RecalibrateAll follows
        /// whatever the inputs expose after a mode change.
        /// </summary>
        void RegisterGainCompensationResets()
        {
            var returnValue = Enumerables.Flatten(new[] {deviceIO.Inputs.Cast<AnalogueInputChannelDriver>()
                  .Select((input) => input.ResetGainCompensationParameter)
            }).ToArray();

            var value = GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.RecalibrateAll);

            // Clearing first keeps repeated calls from piling up duplicate registrations.
            value.DeregisterAllSwitchParameters();
            value.RegisterSwitchParameters(returnValue.ToArray());
        }

        public void RegisterOverloadFlags(DeviceIOCollection collection)
        {
            // Inputs contribute all of their overload flags through SelectMany, while outputs
            // contribute one flag each. For example, two inputs with two flags each and one output
            // give five flags. Unlike the other registration methods here, this one does not
            // assert that collection is non-null.
            var returnValue = Enumerables.Flatten(new[] {collection.Inputs.Cast<AnalogueInputChannelDriver>().SelectMany((input) => input.OverloadFlagParameters),
                collection.Outputs.Cast<AnalogueOutputChannelDriver>().Select((output) => output.SignalOverloadFlagParameter) }).ToArray();

            GetDeviceParameter<LogicalOrDeviceParameter>(DeviceParameterId.AnySignalClipped).RegisterSwitchParameters(returnValue.ToArray());
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Runs only on explicit disposal; the finally block still calls base.Dispose if
                // unsubscribing throws.
                if (disposing && sampleRateHandler != null)
                {
                    sampleRateHandler.StatusChanged -= OnSampleRateStatusChanged;
                    sampleRateHandler = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        internal sealed class Factory : DanteDeviceDriverFactory<SB_16_12_A_DeviceDriver>
        {
            internal Factory(SB_16_12_A_DeviceClassification classification)
                : base(classification) { }

            /// <summary>
            /// Overrides the factory hook so that each created device is an SB_16_12_A_DeviceDriver
            /// bound to the given host and index.
            /// </summary>
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new SB_16_12_A_DeviceDriver(host, indexOnHost);
            }
        }
    }
}
