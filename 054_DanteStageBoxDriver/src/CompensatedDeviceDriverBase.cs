using System.Linq;
using SolteRen;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Base driver for devices which offer driver-level input conditioning.
    /// </summary>
    internal abstract class CompensatedDeviceDriverBase
        : OwnedDanteDeviceDriver<CompensatedDeviceParameterId>,
          IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Appended to the Dante-derived driver id so the compensated driver's id differs from the
        /// plain one.
        /// </summary>
        internal const string CompensatedDeviceIdSuffix = ".Comp";

        /// <summary>
        /// Constructs a new instance of <see cref="CompensatedDeviceDriverBase"/>.
        /// </summary>
        /// <param name="constructionArgs">Driver construction information received from PriroraEngine.</param>
        /// <param name="danteChannelRanges">Tracks the signal paths which have been routed on the owning device.</param>
        protected CompensatedDeviceDriverBase(
            DeviceDriverConstructionArgs constructionArgs,
            DanteChannelRanges danteChannelRanges)
            : base(constructionArgs, danteChannelRanges)
        {
        }

        /// <summary>
        /// Example: a converted id "X" becomes "X.Comp".
        /// </summary>
        internal static string BuildCompensatedDeviceId(DeviceId danteDeviceId)
        {
            return DanteDeviceDriver.ConvertDanteDeviceIdToDriverId(danteDeviceId) + CompensatedDeviceIdSuffix;
        }

        protected override string BuildDeviceId(DeviceId danteDeviceId)
        {
            return BuildCompensatedDeviceId(danteDeviceId);
        }

        /// <summary>
        /// Operating level selector, specifies +4dBu or -10dBV.
        /// </summary>
        public IntDeviceParameter OperatingLevel
            => GetDeviceParameter<IntDeviceParameter>(CompensatedDeviceParameterId.OperatingLevel);

        /// <summary>
        /// Controls whether or not AutoPad is engaged.
        /// </summary>
        /// <remarks>
        /// When AutoPad is engaged, the local gain control is fixed to -10dB
        /// and the level conditioning switches will automatically engage to hold
        /// the signal at the output of the level conditioning stage at approximately
        /// +19dBu or +3dBV.
        /// </remarks>
        public SwitchDeviceParameter AutoPadEnable
            => GetDeviceParameter<SwitchDeviceParameter>(CompensatedDeviceParameterId.AutoPadEnabled);

        /// <inheritdoc />
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // Base setup must run first, because the Left IO collection it builds is read straight
            // after.
            base.BuildAndRegisterIO(netHost);

            // Only the Left sub-host inputs get gain ranges and clearport flags.
            var l = GetDeviceIOCollection(SubHostId.Left);

            // ReSharper disable once TooManyChainedReferences
            l.Inputs.Cast<PluginLayout>()
                .ConfigureGainRanges(this);

            // ReSharper disable once TooManyChainedReferences
            RegisterClearportFlags(l);
        }

        /// <summary>
        /// Cast throws InvalidCastException if any input is not a CompensatedInputChannelDriver.
        /// </summary>
        public void RegisterClearportFlags(DeviceIOCollection collection)
        {
            // Flattens the not-ready flags of every channel, so the clearport parameter is the
            // logical OR of all of them: any one raised flag raises it.
            var l = collection.Inputs.Cast<CompensatedInputChannelDriver>()
                .SelectMany(c => c.DeviceNotReadyFlags)
                .ToArray<BoolDeviceParameter<bool>>();

            // ReSharper disable once TooManyChainedReferences
            GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.Clearport)
                .RegisterSwitchParameters(l);
        }

        /// <summary>
        /// Supplies the IO builder that gets this device's channel ranges.
        /// </summary>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new ClientStackGroupAttribute(DanteChannelRanges);
        }
    }
}
