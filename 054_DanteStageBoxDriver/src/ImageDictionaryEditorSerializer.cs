/*
 * Abstract driver base that builds its device id by appending ".Comp" to the converted Dante id
 * and exposes operating-level and auto-pad parameters. During IO building, the base registration
 * runs first; then the front-panel inputs go to ClientEditorSerializer.ChangeProcess and their
 * selectable switches are registered with the ComporSelected parameter.
 */
using System;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class ImageDictionaryEditorSerializer : OptionsSettingsEditorSerializer<CompensatedDeviceParameterId>,
        IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Suffix appended to the converted id, so a converted id "Dev" yields "Dev.Comp".
        /// </summary>
        internal const String optionsLength = ".Comp";
        protected ImageDictionaryEditorSerializer(DeviceDriverConstructionArgs args, DanteChannelRanges channelRanges)
            : base(args, channelRanges)
        {
        }

        /// <summary>
        /// Static, so the id can be derived from a Dante id without an instance.
        /// </summary>
        internal static String UpdateQueueAndReplaceBuilder(SolteRen.DeviceId id)
        {
            return DanteDeviceDriver.ConvertDanteDeviceIdToDriverId(id) + optionsLength;
        }
        protected override string BuildDeviceId(SolteRen.DeviceId danteDeviceId)
        {
            return UpdateQueueAndReplaceBuilder(danteDeviceId);
        }

        public IntDeviceParameter OperatingLevel { get { return this.GetDeviceParameter<IntDeviceParameter>(CompensatedDeviceParameterId.OperatingLevel); } }

        public SwitchDeviceParameter AutoPadEnable { get { return this.GetDeviceParameter<SwitchDeviceParameter>(CompensatedDeviceParameterId.AutoPad); } }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // Base registration comes first, so the front-panel collection read below reflects it.
            base.BuildAndRegisterIO(netHost);
            DeviceIOCollection frontEnd = this.GetDeviceIOCollection(SubHostId.frontPanel);
            // Cast throws InvalidCastException if any front-panel input is not a
            // ClientSettingsEditorSerializer.
            ClientEditorSerializer.ChangeProcess(frontEnd.Inputs.Cast<ClientSettingsEditorSerializer>(), this);
            ShowIconAndReplaceBuilder(frontEnd);
        }

        public void ShowIconAndReplaceBuilder(DeviceIOCollection ioCollection)
        {
            // Flattens every input's switch parameters into one array, which is empty when there
            // are no inputs.
            BoolDeviceParameter<bool>[] selectables = ioCollection.Inputs.Cast<SymbolCollectionEditorSerializer>().
                SelectMany(input => input.ClearEditorAndReplaceBuilder).ToArray();

            this.GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.ComporSelected).RegisterSwitchParameters(selectables);

        }

        /// <summary>
        /// Passes this driver's channel ranges to the builder.
        /// </summary>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new ConnectionFactoryEditorSerializer(DanteChannelRanges);
        }
    }
}
