using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;


using PRIRORA.TempestDante.IODevice;
using PRIRORA.SB_32_24;


namespace SB_32_24.Driver
{
    /// <summary>
    ///     Factory for deciding what kind of driver to build. Takes the Slot and the channel numbers from the config and works out which kind of Input and Output channels are
    ///     present using configuration information for the IO Card Version number. Using this information it builds a driver which presents a standard interface for the Routing Control, Main Control
    ///     Software. 
    /// </summary>
    internal sealed class CompensatedAnalogueIOBuilder: AudioDeviceIOBuilder<CompensatedInputChannelDriver, AnalogueOutputChannelDriver>
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public CompensatedAnalogueIOBuilder()
        {
        }


        /// <summary>
        /// Builds the input channels for the given slot, with InputCount taken from the base
        /// builder. The base builder sets that count, so the slot and count are passed through
        /// unchanged.
        /// </summary>
        protected override IEnumerable<CompensatedInputChannelDriver> BuildInputChannels(Slot slot)
        {
			// Channel construction is handed to the channel type's own static helper.
			return CompensatedInputChannelDriver.CreateChannels(slot, InputCount);
        }


        /// <summary>
        /// Output channels are built the same way, using OutputCount and the shared output channel
        /// type.
        /// </summary>
        protected override IEnumerable<AnalogueOutputChannelDriver> BuildOutputChannels(Slot slot)
        {
			return AnalogueOutputChannelDriver.CreateChannels(slot, OutputCount);
        }
    }
}
