/*
 * Builds a digital slot's channels through two bulk calls, passing the slot with InputCount for
 * inputs and with OutputCount for outputs. Unlike the analogue builder, it makes no choice per
 * channel.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalAudioIOBuilder : AudioDeviceIOBuilder<ProjectConverterConditionSet,
            PageEditorConditionSet>
    {
        public DigitalAudioIOBuilder() { }

        protected override System.Collections.Generic.IEnumerable<ProjectConverterConditionSet>
                BuildInputChannels(PRIRORA.SolraLor.Domains.Slot slot)
        {
            return ProjectConverterConditionSet.RebuildDeviceAndPublishAssistant(
                slot, this.InputCount);
        }

        protected override System.Collections.Generic.IEnumerable<PageEditorConditionSet>
                BuildOutputChannels(PRIRORA.SolraLor.Domains.Slot slot)
        {
            return PageEditorConditionSet.RebuildDeviceAndPublishAssistant(
                slot, this.OutputCount);
        }
    }
}
