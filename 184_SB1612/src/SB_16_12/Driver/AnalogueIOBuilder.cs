#region Imports

using System.Collections.Generic;
using PRIRORA.SB_16_12.Driver.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

#endregion

namespace SB_16_12.Driver
{
  /// <summary>
  /// Builds the plain analogue channel type. The B driver uses CompensatedAnalogueIOBuilder in its
  /// place. The output type is the same in both.
  /// </summary>
  internal sealed class AnalogueIOBuilder : AudioDeviceIOBuilder<ConditionLoaderGroupAttribute, TeltanexFactoryGroupAttribute>
  {
    #region AudioDeviceIOBuilder Members

    protected override IEnumerable<ConditionLoaderGroupAttribute> BuildInputChannels(Slot slot)
    {
      return ConditionLoaderGroupAttribute.RegisterReferenceAndClearServer(slot, InputCount);
    }

    protected override IEnumerable<TeltanexFactoryGroupAttribute> BuildOutputChannels(Slot slot)
    {
      return TeltanexFactoryGroupAttribute.RegisterReferenceAndClearServer(slot, OutputCount);
    }

    #endregion
  }
}
