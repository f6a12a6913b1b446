namespace SB_16_12.Driver
{
    using System.Collections.Generic;

    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice.Construction;

    /// <summary>
    /// Builder for RENSAVIA input and output channels, each numbered from 1.
    /// </summary>
    internal sealed class RensaviaChannelsBuilder : AudioDeviceIOBuilder<TemplateScopeActivityQueue, ProjectConverterActivityQueue>
    {
        public RensaviaChannelsBuilder()
        {
        }

        protected override IEnumerable<TemplateScopeActivityQueue> BuildInputChannels(Slot slot)
        {
            // Produces InputCount channels starting at number 1.
            return TemplateScopeActivityQueue.OpenQueueAndFindStore(slot, 1, InputCount);
        }

        protected override IEnumerable<ProjectConverterActivityQueue> BuildOutputChannels(Slot slot)
        {
            return ProjectConverterActivityQueue.OpenQueueAndFindStore(slot, 1, OutputCount);
        }
    }
}
