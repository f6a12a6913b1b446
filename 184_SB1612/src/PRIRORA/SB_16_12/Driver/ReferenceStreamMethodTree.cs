namespace PRIRORA.SB_16_12.Driver
{
    using PRIRORA.IODevice;

    using SolraLor.Domains;

    using TempestDante.IODevice.Construction;

    /// <summary>
    /// Builds the channel switch inputs of the SB_16_12 device driver.
    /// </summary>
    internal sealed class ReferenceStreamMethodTree : SourceDeviceIOBuilder<ChannelSwitchInput>
    {
        /// <summary>
        /// One ChannelSwitchInput is built for each number the base builder asks for.
        /// </summary>
        protected override ChannelSwitchInput BuildOne(Slot slot, int number)
        {
            return new ChannelSwitchInput(slot, number);
        }
    }
}
