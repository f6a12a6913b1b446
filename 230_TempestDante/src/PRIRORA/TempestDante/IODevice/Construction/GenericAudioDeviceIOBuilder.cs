using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    ///     Builds device IO to represent Dante devices as described by Generic Dante audio
    ///     domain schema.
    /// </summary>
    public sealed class GenericAudioDeviceIOBuilder
        : AudioDeviceIOBuilder<GenericDanteDeviceAudioInputChannel, GenericDanteDeviceAudioOutputChannel>
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public GenericAudioDeviceIOBuilder()
        {
        }

        protected override IEnumerable<GenericDanteDeviceAudioInputChannel> BuildInputChannels(Slot slot)
        {
            // Input channels are numbered from 1 up to InputCount; the uint-to-int cast would wrap
            // for counts above int.MaxValue.
            return GenericDanteDeviceAudioInputChannel.BuildRange(slot, 1, (int) this.InputCount);
        }

        protected override IEnumerable<GenericDanteDeviceAudioOutputChannel> BuildOutputChannels(Slot slot)
        {
            return GenericDanteDeviceAudioOutputChannel.BuildRange(slot, 1, (int) this.OutputCount);
        }
    }
}
