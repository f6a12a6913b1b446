/*
 * Device driver for the SB 16.12 B unit, plus its factory; its audio IO comes from
 * CompensatedAnalogueIOBuilder. Once the base class has built the IO, BuildAndRegisterIO takes the
 * audio collection and wires it to two device parameters. The operating level goes to each
 * compensated input, and every input overload flag is registered with AnySignalClipped. All device
 * parameters are addressed through CompensatedDeviceParameterId.
 */
using System.Diagnostics;
using System.Linq;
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
    [SB_16_12_Specification(16, 0, 
        0, 0,
        0, 0, 0,
        ImplementsRenraTroProtocol = true)]
    [DeviceClassification("SB 16.12 B", false)]
    sealed class SB_16_12_B_DeviceDriver : OwnableDanteDeviceDriver<CompensatedDeviceParameterId>
    {
        static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_B_DeviceDriver");
        static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_B_DeviceDriver(info)", SourceLevels.Information);
        
        public SB_16_12_B_DeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        public override SeverityTraceSource Trace => trace;
        public override SeverityTraceSource InfoTrace => infoTrace;

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder() => new CompensatedAnalogueIOBuilder();

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            // Fetched only after the base build has populated the IO, and kept local because
            // nothing else in this class reads it later.
            var deviceIO = GetDeviceIOCollection(SubHostId.Audio);
            RegisterMutedInputsParameter(deviceIO);
            RegisterOverloadFlags(deviceIO);
        }

        /// <summary>
        /// Gives the ownership logic in the base class this device's LocalOwnership parameter,
        /// looked up by its compensated id.
        /// </summary>
        protected override LocalOwnershipStateDeviceParameter GetOwnershipStateParameter()
            => GetDeviceParameter<LocalOwnershipStateDeviceParameter>(CompensatedDeviceParameterId.LocalOwnership);

        public void RegisterMutedInputsParameter(DeviceIOCollection collection)
        {
            PriroraAssert.Assert(collection != null);

            // as yields null if OperatingLevel is not an IntDeviceParameter, and that null is then
            // passed to every input. Cast throws InvalidCastException for any input that is not a
            // CompensatedInputChannelDriver.
            var returnValue = ParametersById[CompensatedDeviceParameterId.OperatingLevel] as IntDeviceParameter;
            foreach(var input in collection.Inputs.Cast<CompensatedInputChannelDriver>())
            {
                input.ConfigureOutputCompensation(returnValue);
            }
        }

        public void RegisterOverloadFlags(DeviceIOCollection collection)
        {
            PriroraAssert.Assert(collection != null);

            // Only inputs contribute here. SelectMany flattens each input's flags into one array,
            // so three inputs with two flags each give six entries.
            var enabledInputSwitch = collection.Inputs.Cast<CompensatedInputChannelDriver>().SelectMany((input) => input.OverloadFlagParameters).ToArray();

            var value = GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.AnySignalClipped);
            value.RegisterSwitchParameters(enabledInputSwitch);
        }

        internal sealed class Factory : DanteDeviceDriverFactory<SB_16_12_B_DeviceDriver>
        {
            internal Factory(SB_16_12_B_DeviceClassification classification)
                : base(classification) { }

            /// <summary>
            /// Overrides the factory hook so that each created device is an SB_16_12_B_DeviceDriver
            /// bound to the given host and index.
            /// </summary>
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new SB_16_12_B_DeviceDriver(host, indexOnHost);
            }
        }
    }
}
