/*
 * Supplies the analogue input and output channels for a device slot. Each build hook passes the
 * stored resource importer, the slot and the inherited InputCount or OutputCount to the static
 * EditToolboxAndJoinDirectory factory on the matching channel type. The importer is held from
 * construction until managed disposal.
 */
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class AnalogueIOBuilder : AudioDeviceIOBuilder<CommandConverterMemoryResolver, FormLayoutMemoryResolver>
    {
        private ResourceImporter resources;

        public AnalogueIOBuilder(ResourceImporter resources)
        {
            this.resources = resources;
        }
        protected override IEnumerable<CommandConverterMemoryResolver> BuildInputChannels(Slot slot)
        {
            return CommandConverterMemoryResolver.EditToolboxAndJoinDirectory(resources, slot, InputCount);
        }

        protected override IEnumerable<FormLayoutMemoryResolver> BuildOutputChannels(Slot slot)
        {
            return FormLayoutMemoryResolver.EditToolboxAndJoinDirectory(resources, slot, OutputCount);
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // The importer reference is dropped only on the managed path. Base disposal
                    // sits in the finally block, so it runs whichever branch is taken.
                    resources = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

    }
}
