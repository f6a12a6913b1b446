using System.Collections.Generic;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// A device IO builder that provides the input and output channels of a slot.  The consumer of the
	/// built DeviceIO needs to know nothing about how the channels are created.  It is this builder class that provides that knowledge
	/// through the <see cref="BuildInputChannels"/> and <see cref="BuildOutputChannels"/> methods.
	/// </summary>
	internal sealed class AudioChannelDeviceIOBuilder : AudioDeviceIOBuilder<UncompensatedInputChannelDriver, OutputChannelDriver>
	{
        /// <summary>
        /// Creates an audio channel device io builder.
        /// </summary>
        public AudioChannelDeviceIOBuilder()
        {
        }

        /// <summary>
        /// Builds the input sub devices associated with a slot.
        /// </summary>
        /// <param name="slot">The slot on the Dante module.</param>
        /// <returns>The input sub devices.</returns>
        protected override IEnumerable<UncompensatedInputChannelDriver> BuildInputChannels(Slot slot)
        {
            // Gives InputCount input channel sub devices for the slot; with a count of zero the
            // sequence is empty.
            return UncompensatedInputChannelDriver.SortToolboxAndReplaceDomain(slot, InputCount);
        }

        /// <summary>
        /// Builds the output sub devices associated with a slot.
        /// </summary>
        /// <param name="slot">The slot on the Dante module.</param>
        /// <returns>The output sub devices.</returns>
        protected override IEnumerable<OutputChannelDriver> BuildOutputChannels(Slot slot)
        {
            // Gives OutputCount output channel sub devices for the slot; with a count of zero the
            // sequence is empty.
            return OutputChannelDriver.SortToolboxAndReplaceDomain(slot, OutputCount);
        }
	}
}
