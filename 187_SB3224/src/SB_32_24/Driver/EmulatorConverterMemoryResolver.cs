/*
 * Builds the input and output channel sets for this device type by delegating each side to a
 * static helper of its channel type, passing the stored resource importer, the slot, and the count
 * from the base builder. The importer reference is dropped on managed disposal before the base
 * class disposes.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    internal sealed class EmulatorConverterMemoryResolver : AudioDeviceIOBuilder<EmulatorProviderMemoryResolver, FunctionProviderMemoryResolver>
    {
        public EmulatorConverterMemoryResolver( ResourceImporter resources )
        {
            _resources = resources;
        }

        protected override IEnumerable<EmulatorProviderMemoryResolver> BuildInputChannels( Slot slot )
                => EmulatorProviderMemoryResolver.EditToolboxAndJoinDirectory( _resources, slot, InputCount );

        protected override IEnumerable<FunctionProviderMemoryResolver> BuildOutputChannels( Slot slot )
                => FunctionProviderMemoryResolver.EditToolboxAndJoinDirectory( _resources, slot, OutputCount );

        /// <summary>
        /// The finally block lets base disposal run even if the managed branch is changed and
        /// begins to throw.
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
        /// After managed disposal this is null, which is what both builders would then pass on.
        /// </summary>
        ResourceImporter _resources;
    }
}
