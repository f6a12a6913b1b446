/*
 * Supplies the channel drivers for a card with digital inputs and digital outputs, following the
 * analogue builder but with the digital driver types. Each override forwards the slot and the
 * inherited count to that driver type's CreateChannels.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice.Construction;


using PRIRORA.TempestDante.IODevice;
using PRIRORA.SB_32_24;

namespace SB_32_24.Driver
{
    /// <summary>
    ///     Factory for building a card driver conforming to these behaviours: AudioDeviceIO
    /// </summary>
    internal sealed class DigitalIOBuilder: AudioDeviceIOBuilder<DigitalInputChannelDriver, DigitalOutputChannelDriver>
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        #region DigitalIOBuilder() ...
        public DigitalIOBuilder()
        {
        }
        #endregion


        #region protected override IEnumerable<DigitalInputChannelDriver> BuildInputChannels(Slot slot) ...
        /// <summary>
        /// Returns whatever sequence CreateChannels yields; this class adds no filtering or
        /// ordering of its own.
        /// </summary>
        protected override IEnumerable<DigitalInputChannelDriver> BuildInputChannels(Slot slot)
        {
			return DigitalInputChannelDriver.CreateChannels(slot, InputCount);
        }
        #endregion
        #region protected override IEnumerable<DigitalOutputChannelDriver> BuildOutputChannels(Slot slot) ...
        /// <summary>
        /// Inputs and outputs are built from separate inherited counts, so InputCount and
        /// OutputCount may differ.
        /// </summary>
        protected override IEnumerable<DigitalOutputChannelDriver> BuildOutputChannels(Slot slot)
        {
			return DigitalOutputChannelDriver.CreateChannels(slot, OutputCount);
        }
        #endregion
    }
}
