/*
 * Supplies the channel drivers for a card whose inputs and outputs are both analogue. Each
 * override passes the slot and the inherited InputCount or OutputCount to the matching driver
 * type's CreateChannels.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;




using PRIRORA.TempestDante.IODevice;
using PRIRORA.SB_32_24;

namespace SB_32_24.Driver
{
	/// <summary>
	///     Factory for building a card driver conforming to these behaviours: AudioDeviceIO
	/// </summary>
	internal sealed class AnalogueIOBuilder: AudioDeviceIOBuilder<AnalogueInputChannelDriver, AnalogueOutputChannelDriver>
	{
	    /// <summary>
	    /// 	Constructor
	    /// </summary>
	    public AnalogueIOBuilder()
	    {
	    }


	    protected override IEnumerable<AnalogueInputChannelDriver> BuildInputChannels(Slot slot)
	    {
			return AnalogueInputChannelDriver.CreateChannels(slot, InputCount);
	    }


	    /// <summary>
	    /// This is the same output driver the compensated builder uses, so the two builders differ
	    /// only in their input channels.
	    /// </summary>
	    protected override IEnumerable<AnalogueOutputChannelDriver> BuildOutputChannels(Slot slot)
	    {
			return AnalogueOutputChannelDriver.CreateChannels(slot, OutputCount);
	    }
	}
}
