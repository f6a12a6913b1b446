/*
 * Builds an audio device's input and output channel sets by handing each side to a static helper
 * of its channel type, together with the resource importer given at construction, the slot, and
 * the count the base builder supplies.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    internal sealed class AddinListMemoryResolver : AudioDeviceIOBuilder<OutlineSetMemoryResolver, FormLayoutMemoryResolver>
    {
        public AddinListMemoryResolver( ResourceImporter resources )
        {
            _resources = resources;
        }

        protected override IEnumerable<OutlineSetMemoryResolver> BuildInputChannels( Slot slot )
                => OutlineSetMemoryResolver.EditToolboxAndJoinDirectory( _resources, slot, InputCount );

        protected override IEnumerable<FormLayoutMemoryResolver> BuildOutputChannels( Slot slot )
                => FormLayoutMemoryResolver.EditToolboxAndJoinDirectory( _resources, slot, OutputCount );

        /// <summary>
        /// On managed disposal the importer reference is dropped first, and the finally block still
        /// lets the base class dispose its own state.
        /// </summary>
        protected override void Dispose( bool canDisposeManagedResources )
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    _resources = null;
                }
            }
            finally
            {
                base.Dispose( canDisposeManagedResources );
            }
        }

        /// <summary>
        /// Set by the constructor and cleared on managed disposal, so both build methods pass null
        /// after that point.
        /// </summary>
        ResourceImporter _resources;
    }
}
