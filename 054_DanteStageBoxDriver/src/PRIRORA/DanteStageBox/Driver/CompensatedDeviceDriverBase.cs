/*
 * Base for compensated stage-box device drivers. It suffixes device ids with its constant and
 * exposes the device-wide operating level and auto-pad switch. After the base IO build, it applies
 * those settings to every audio input and gathers every input's overload flags into the device's
 * AnySignalClipped parameter. Audio IO is built by a ranged input builder over the device's
 * channel ranges.
 */
using System.Linq;
using SolteRen;
using PRIRORA.TempestDante;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteStageBox.Driver
{
    abstract class CompensatedDeviceDriverBase : StageBoxDeviceDriver<CompensatedDeviceParameterId>, IProvidesAnalogueGainConditioning
    {
        internal const string cancelCount = ".Comp";

        protected CompensatedDeviceDriverBase(DeviceDriverConstructionArgs constructionArgs, DanteChannelRanges danteChannelRanges)
            : base(constructionArgs, danteChannelRanges)
        {
        }

        internal static string ResolveProcessAndReplaceDomain(DeviceId danteDeviceId)
        {
            // The constant is appended to the generically converted id, so a converted id D
            // becomes D.Comp.
            return DanteDeviceDriver.ConvertDanteDeviceIdToDriverId(danteDeviceId) + cancelCount;
        }

        protected override string BuildDeviceId(DeviceId danteDeviceId)
        {
            return ResolveProcessAndReplaceDomain(danteDeviceId);
        }

        /// <summary>
        /// Looked up on every read, and ApplyGainConditioning reads it once per gain handler.
        /// </summary>
        public IntDeviceParameter OperatingLevel => GetDeviceParameter<IntDeviceParameter>(CompensatedDeviceParameterId.OperatingLevel);

        public SwitchDeviceParameter AutoPadEnable => GetDeviceParameter<SwitchDeviceParameter>(CompensatedDeviceParameterId.AutoPadEnable);

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            DeviceIOCollection inputCollection = GetDeviceIOCollection(SubHostId.Audio);
            // Every input must implement IGainChannel, or the cast throws.
            inputCollection.Inputs.Cast<IGainChannel>().ApplyGainConditioning(this);
            RegisterSignalOverloadFlags(inputCollection);
        }

        public void RegisterSignalOverloadFlags(DeviceIOCollection ioCollection)
        {
            // Every input must be a CompensatedInputChannelDriver for this cast; all their connection
            // switches are gathered.
            BoolDeviceParameter<bool>[] connectionParameters = ioCollection.Inputs
            .Cast<CompensatedInputChannelDriver>()
            .SelectMany(channel => channel.OverloadFlagParameters)
            .ToArray();
            // All inputs' flags go into one array, so each input adds up to two entries, and with
            // no inputs an empty array is registered.
            GetDeviceParameter<LogicalOrDeviceParameter>(
                                  CompensatedDeviceParameterId.AnySignalClipped)
                              .RegisterSwitchParameters(connectionParameters);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new RangedInputDeviceIOBuilder(DanteChannelRanges);
        }
    }
}
