using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Builds the <see cref="DigitalInputPairDriver"/> objects of the hardware device, one per digital input
    /// pair channel.
    /// </summary>
    internal sealed class NodeInvokerGroupAttribute : SourceDeviceIOBuilder<DigitalInputPairDriver>
    {
        /// <summary>
        /// Builds one <see cref="DigitalInputPairDriver"/> object that the device has on the specified
        /// slot.
        /// </summary>
        /// <param name="slot">The slot on which the device is being described.</param>
        /// <param name="number">The number of the channel.</param>
        /// <returns>
        /// A <see cref="DigitalInputPairDriver"/> object.
        /// </returns>
        protected override DigitalInputPairDriver BuildOne(Slot slot, int number)
        {
            // Called once per channel number, and the object is built with that number.
            return new DigitalInputPairDriver(slot, number);
        }
    }
}
