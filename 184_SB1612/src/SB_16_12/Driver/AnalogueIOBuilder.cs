/*
 * Supplies the plain analogue channel set for a slot. Inputs are created as
 * AnalogueInputChannelDriver and outputs as AnalogueOutputChannelDriver, each in one batch sized
 * by the builder's InputCount or OutputCount.
 */
#region Imports

using System.Collections.Generic;
using PRIRORA.SB_16_12.Driver.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

#endregion

namespace SB_16_12.Driver
{
  internal sealed class AnalogueIOBuilder : AudioDeviceIOBuilder<AnalogueInputChannelDriver, AnalogueOutputChannelDriver>
  {
    #region AudioDeviceIOBuilder Members

    /// <summary>
    /// The whole input set for the slot comes from one Create call; a count of zero is passed
    /// through unchanged.
    /// </summary>
    protected override IEnumerable<AnalogueInputChannelDriver> BuildInputChannels(Slot slot)
    {
      return AnalogueInputChannelDriver.Create(slot, InputCount);
    }

    protected override IEnumerable<AnalogueOutputChannelDriver> BuildOutputChannels(Slot slot)
    {
      return AnalogueOutputChannelDriver.Create(slot, OutputCount);
    }

    #endregion
  }
}
