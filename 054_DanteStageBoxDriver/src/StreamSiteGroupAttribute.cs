/*
 * Builds an audio device's channels from one slot. Input channels come from VectorLoader sized by
 * InputCount, and output channels come from ProcessEventArgs sized by OutputCount, both counts
 * taken from the base builder.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class StreamSiteGroupAttribute : AudioDeviceIOBuilder<VectorLoader, ProcessEventArgs>
    {
        protected override IEnumerable<VectorLoader> BuildInputChannels(Slot slot)
        {
            return VectorLoader.RegisterReferenceAndClearServer(slot, InputCount);
        }

        protected override IEnumerable<ProcessEventArgs> BuildOutputChannels(Slot slot)
        {
            return ProcessEventArgs.RegisterReferenceAndClearServer(slot, OutputCount);
        }
    }
}
