/*
 * Drives the SB 32.24 B device on top of the shared SB_32_24 driver base, keyed by compensated
 * parameter ids. The base builds the standard IO first. This class then fetches the audio IO
 * collection and gives every input the operating-level parameter for gain compensation. It then
 * gathers every input's overload flags into the AnySignalClipped logical-or parameter. The two
 * trace sources are static, so every instance logs to the same named sources. The nested Factory
 * creates one driver per host and index.
 */
using PRIRORA.Severity;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace SB_32_24.Driver
{
    /// <summary>
    /// The base class reads ChannelSwitchCount and DanteModuleCount from this attribute through
    /// GetValue, and a count of zero skips building that collection.
    /// </summary>
    [SB_32_24_Specification(32, 0, 0, 0, 0, 0, 0, 0, ImplementsRenraTroProtocol = true)]
    [DeviceClassification("SB 32.24 B", false)]
    [DeviceContracts]
    internal sealed class SB_32_24_B_DeviceDriver
        : SB_32_24_DeviceDriverBase<CompensatedDeviceParameterId>
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver");
        /// <summary>
        /// Same source family as trace, but fixed at Information level for informational output.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }

        public override SeverityTraceSource InfoTrace
        {
            get
            {
                return infoTrace;
            }
        }

        public SB_32_24_B_DeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        /// <summary>
        /// The casts to CompensatedInputChannelDriver below assume the audio inputs come out of
        /// this builder as that type.
        /// </summary>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new CompensatedAnalogueIOBuilder();
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base call must come first, because it creates the audio collection that the next
            // line fetches.
            base.BuildAndRegisterIO(netHost);
            DeviceIOCollection analogueIO = base.GetDeviceIOCollection(SubHostId.Audio);
            // Gain compensation is configured before the overload flags are gathered.
            ConfigureInputsGainCompensation(analogueIO);
            BuildLogicalOrParameters(analogueIO);
        }

        /// <summary>
        /// The base calls this while building channel switches and Dante modules, so that parameter
        /// must already exist by then.
        /// </summary>
        protected override LocalOwnershipStateDeviceParameter GetLocalOwnershipStateParameter()
        {
            return base.GetDeviceParameter<LocalOwnershipStateDeviceParameter>(CompensatedDeviceParameterId.LocalOwnership);
        }

        /// <summary>
        /// Every input must be a CompensatedInputChannelDriver, or the cast throws. A missing or
        /// differently typed connection state parameter passes null to each input.
        /// </summary>
        public void ConfigureInputsGainCompensation(DeviceIOCollection collection)
        {
            PriroraAssert.Assert(collection != null);
            var operatingLevel = ParametersById[CompensatedDeviceParameterId.OperatingLevel] as IntDeviceParameter;
            foreach (CompensatedInputChannelDriver input in collection.Inputs.Cast<CompensatedInputChannelDriver>())
            {
                input.ConfigureGainCompensation(operatingLevel);
            }
        }

        public void BuildLogicalOrParameters(DeviceIOCollection collection)
        {
            PriroraAssert.Assert(collection != null);
            // Flattens the overload flags of all inputs into one array; three inputs with two
            // flags each give six switches.
            BoolDeviceParameter<bool>[] switches = collection.Inputs.Cast<CompensatedInputChannelDriver>().SelectMany(input => input.OverloadFlagParameters).ToArray();
            // A missing AnySignalClipped parameter of this type leaves nothing to register on, so
            // the call fails.
            GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.AnySignalClipped).RegisterSwitchParameters(switches);
        }

        /// <summary>
        /// Creates drivers for the SB 32.24 B classification passed in by the caller.
        /// </summary>
        internal sealed class Factory : DeviceDriverFactoryBase<SB_32_24_B_DeviceDriver>
        {
            internal Factory(SB_32_24_B_DeviceClassification classification)
                : base(classification)
            {
            }

            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new SB_32_24_B_DeviceDriver(host, indexOnHost);
            }
        }
    }
}
