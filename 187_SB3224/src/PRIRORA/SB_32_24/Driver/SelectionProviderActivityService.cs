/*
 * Builds the input and output channels of an audio device for a slot by calling static
 * UpdateNodeAndClonePane helpers on the two channel types. Each call passes the ResourceImporter
 * given at construction together with InputCount or OutputCount. Channel building needs that
 * importer, so it must happen before Dispose(true) clears it.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class SelectionProviderActivityService : AudioDeviceIOBuilder<FileLoaderActivityService, ActionResolverActivityService>
    {
        private ResourceImporter resourceImporter;

        public SelectionProviderActivityService(ResourceImporter resourceImporter)
        {
            this.resourceImporter = resourceImporter;
        }

        protected override IEnumerable<FileLoaderActivityService> BuildInputChannels(Slot slot)
        {
            return FileLoaderActivityService.UpdateNodeAndClonePane(resourceImporter, slot, InputCount);
        }

        protected override IEnumerable<ActionResolverActivityService> BuildOutputChannels(Slot slot)
        {
            return ActionResolverActivityService.UpdateNodeAndClonePane(resourceImporter, slot, OutputCount);
        }

        /// <summary>
        /// Only the reference is dropped, not disposed, and the finally block still runs the base
        /// cleanup even if the body throws.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    resourceImporter = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
