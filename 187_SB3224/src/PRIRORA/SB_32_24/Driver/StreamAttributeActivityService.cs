/*
 * Creates an audio device's channels for a slot. Input building goes to
 * ControlManagerActivityService and output building to MenuServiceActivityService, both through
 * their static UpdateNodeAndClonePane methods, each given the stored ResourceImporter and the
 * matching InputCount or OutputCount. After Dispose(true) nulls the importer, any later build
 * would pass null.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class StreamAttributeActivityService : AudioDeviceIOBuilder<ControlManagerActivityService, MenuServiceActivityService>
    {
        private ResourceImporter resourceImporter;

        public StreamAttributeActivityService(ResourceImporter resourceImporter)
        {
            this.resourceImporter = resourceImporter;
        }

        protected override IEnumerable<ControlManagerActivityService> BuildInputChannels(Slot slot)
        {
            return ControlManagerActivityService.UpdateNodeAndClonePane(resourceImporter, slot, InputCount);
        }

        protected override IEnumerable<MenuServiceActivityService> BuildOutputChannels(Slot slot)
        {
            return MenuServiceActivityService.UpdateNodeAndClonePane(resourceImporter, slot, OutputCount);
        }

        /// <summary>
        /// The importer comes in through the constructor, so it is only released here, not
        /// disposed, and base disposal still runs through finally.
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
