/*
 * Builds digital channel drivers for a slot, sized by the base builder's counts.
 */
namespace SB_16_12.Driver
{
    using System.Collections.Generic;

    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice.Construction;

    /// <summary>
    /// Builder for RENSAVIA input and output channels, each numbered from 1.
    /// </summary>
    internal sealed class RensaviaChannelsBuilder : AudioDeviceIOBuilder<DigitalInputChannelDriver, DigitalOutputChannelDriver>
    {
        public RensaviaChannelsBuilder()
        {
        }

        protected override IEnumerable<DigitalInputChannelDriver> BuildInputChannels(Slot slot)
        {
            // Inputs come from DigitalInputChannelDriver.Create with InputCount.
            return DigitalInputChannelDriver.Create(slot, InputCount);
        }

        protected override IEnumerable<DigitalOutputChannelDriver> BuildOutputChannels(Slot slot)
        {
            // Outputs come from a different factory method,
            // DigitalOutputChannelDriver.CreateChannels, with OutputCount.
            return DigitalOutputChannelDriver.CreateChannels(slot, OutputCount);
        }
    }
}
