/*
 * An abstract driver scope for compensated device parameters, whose device id is the converted
 * Dante id plus a fixed suffix. Building IO runs the base registration, then hands the
 * audio-processing inputs and this driver to DialogQueue.BuildMemory. It then collects every
 * input's boolean flags into the AudioClipping logical-OR parameter.
 */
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
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class OutlineTable
        : EmulatorScope<CompensatedDeviceParameterId>, IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// This suffix keeps this driver's id distinct from the plain converted id of the same
        /// Dante device.
        /// </summary>
        internal const string managerAvailableAndcontainerInstance = ".Comp";

        protected OutlineTable(DeviceDriverConstructionArgs constructionArgs, DanteChannelRanges channelRanges)
            : base(constructionArgs, channelRanges)
        {
        }

        /// <summary>
        /// This is static so the id can be computed without an instance, and BuildDeviceId reuses
        /// it so both paths give the same string.
        /// </summary>
        internal static string EditAndClonePane(DeviceId danteDeviceId)
        {
            return
                DanteDeviceDriver.ConvertDanteDeviceIdToDriverId(danteDeviceId)
                + managerAvailableAndcontainerInstance;
        }

        protected override string BuildDeviceId(DeviceId danteDeviceId)
        {
            return EditAndClonePane(danteDeviceId);
        }

        public IntDeviceParameter OperatingLevel
        {
            get
            {
                return GetDeviceParameter<IntDeviceParameter>(CompensatedDeviceParameterId.OperatingLevel);
            }
        }

        public SwitchDeviceParameter AutoPadEnable
        {
            get
            {
                return GetDeviceParameter<SwitchDeviceParameter>(CompensatedDeviceParameterId.AutoPadEnable);
            }
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            // The audio-processing collection is read only after base registration has run.
            var deviceIoCollection = GetDeviceIOCollection(SubHostId.AudioProcessing);

            DialogQueue.BuildMemory(deviceIoCollection.Inputs.Cast<EditorHelper>(), this);

            ReplaceToolboxAndClonePane(deviceIoCollection);
        }

        public void ReplaceToolboxAndClonePane(DeviceIOCollection ioCollection)
        {
            // Each input's flag sequence is flattened into one array, so two inputs with three
            // flags each give six flags for AudioClipping to combine.
            var latchFlags = ioCollection.Inputs.Cast<PackageEditor>()
                .SelectMany(input => input.CloneOutlineAndClonePane).ToArray<BoolDeviceParameter<bool>>();

            GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.AudioClipping)
                .RegisterSwitchParameters(latchFlags);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            // The cast throws InvalidCastException unless the concrete subclass derives from
            // DanteDeviceDriver.
            return new DomainSettings(Resources, ((DanteDeviceDriver)this).DanteChannelRanges);
        }
    }
}
