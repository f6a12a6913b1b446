/*
 * Builds ChannelSwitchInput items for the base builder, one per requested slot and number, each
 * given the parameter range builder from the base class's Resources.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    internal sealed class PackageTreeMemoryResolver : SourceDeviceIOBuilder<ChannelSwitchInput>
    {
        public PackageTreeMemoryResolver() : base()
        {
        }

        protected override ChannelSwitchInput BuildOne( Slot slot, int number )
                => new ChannelSwitchInput( slot, number, Resources.ParameterRangeBuilder );
    }
}
