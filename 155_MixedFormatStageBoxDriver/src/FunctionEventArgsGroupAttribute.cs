using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Builds the <see cref="StoreStreamGroupAttribute"/> and <see cref="XmlFileSiteGroupAttribute"/> channel
    /// objects of the hardware device. There is one object per channel.
    /// </summary>
    internal sealed class FunctionEventArgsGroupAttribute : AudioDeviceIOBuilder<StoreStreamGroupAttribute, XmlFileSiteGroupAttribute>
    {
        /// <summary>
        /// Builds one or more <see cref="StoreStreamGroupAttribute"/> objects that the device has on the specified
        /// slot. If this <c>DeviceIOBuilder</c> has multiple channels that need to be described then
        /// this method will return multiple objects.
        /// </summary>
        /// <param name="slot">The slot on which the device is being described.</param>
        /// <returns>
        /// One or more <see cref="StoreStreamGroupAttribute"/> objects.
        /// </returns>
        protected override IEnumerable<StoreStreamGroupAttribute> BuildInputChannels(Slot slot)
        {
            // The whole range is delegated in one call, with InputCount as the channel count.
            return StoreStreamGroupAttribute.RegisterReferenceAndClearServer(slot, this.InputCount);
        }

        /// <summary>
        /// Builds one or more <see cref="XmlFileSiteGroupAttribute"/> objects that the device has on the specified
        /// slot. If this <c>DeviceIOBuilder</c> has multiple channels that need to be described then
        /// this method will return multiple objects.
        /// </summary>
        /// <param name="slot">The slot on which the device is being described.</param>
        /// <returns>
        /// One or more <see cref="XmlFileSiteGroupAttribute"/> objects.
        /// </returns>
        protected override IEnumerable<XmlFileSiteGroupAttribute> BuildOutputChannels(Slot slot)
        {
            // Same pattern as the inputs, with OutputCount as the channel count.
            return XmlFileSiteGroupAttribute.RegisterReferenceAndClearServer(slot, this.OutputCount);
        }
    }
}
