using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Implements a builder for RensaviaChannelInput and RensaviaChannelOutput objects.
    /// </summary>
    internal sealed class EmulatorStackSymbolSite : AudioDeviceIOBuilder<PackageAttributeSymbolSite, WindowServiceSymbolSite>
    {
        protected override IEnumerable<PackageAttributeSymbolSite> BuildInputChannels( Slot slot )
        {
            // RENSAVIA inputs are numbered from 1 up to InputCount.
            return PackageAttributeSymbolSite.LoadBuilderAndSaveStream( slot, 1, InputCount );
        }

        protected override IEnumerable<WindowServiceSymbolSite> BuildOutputChannels( Slot slot )
        {
            // RENSAVIA outputs are numbered from 1 up to OutputCount.
            return WindowServiceSymbolSite.LoadBuilderAndSaveStream( slot, 1, OutputCount );
        }
    }
}
