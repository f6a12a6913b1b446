namespace SB_16_12.Driver
{
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SB_16_12.Driver;

    /// <summary>
    /// Creates one RENSAVIA input object per pair counted by the driver.
    /// </summary>
    internal sealed class RensaviaInputBuilder : SourceDeviceIOBuilder<ChannelSwitchInput>
    {
        public RensaviaInputBuilder()
        {
        }

        protected override ChannelSwitchInput BuildOne(Slot slot, int number)
        {
            return new ChannelSwitchInput(slot, number);
        }
    }
}
