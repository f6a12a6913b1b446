using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Builds the channel switch inputs of a slot.
    /// </summary>
    /// <seealso cref="SourceDeviceIOBuilder{ChannelSwitchInput}"/>
    internal sealed class PageContextMethodTree : SourceDeviceIOBuilder<ChannelSwitchInput>
    {
        /// <summary>
        /// Builds one channel switch input.
        /// </summary>
        /// <returns>The new channel switch input.</returns>
        protected override ChannelSwitchInput BuildOne(Slot slot, int number)
        {
            // A new input is made on every call, keyed by slot and number. Its numbering base is
            // set by the base builder.
            return new ChannelSwitchInput(slot, number);
        }

    }

}
