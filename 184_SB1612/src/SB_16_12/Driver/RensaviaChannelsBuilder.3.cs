#region Imports

using System.Collections.Generic;
using PRIRORA.SB_16_12.Driver.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

#endregion

namespace SB_16_12.Driver
{
  /// <summary>
  /// Builds the RENSAVIA input and output channels. Counts come from the builder's InputCount and
  /// OutputCount. The RENSAVIA input count also sizes the channel-switch inputs.
  /// </summary>
  internal sealed class RensaviaChannelsBuilder : AudioDeviceIOBuilder<SolutionManagerGroupAttribute, ComponentEventArgsGroupAttribute>
  {
    #region AudioDeviceIOBuilder<SourceChannel, DestinationChannel> Members

    protected override IEnumerable<SolutionManagerGroupAttribute> BuildInputChannels(Slot slot)
    {
      return SolutionManagerGroupAttribute.RegisterReferenceAndClearServer(slot, InputCount);
    }

    protected override IEnumerable<ComponentEventArgsGroupAttribute> BuildOutputChannels(Slot slot)
    {
      return ComponentEventArgsGroupAttribute.RegisterReferenceAndClearServer(slot, OutputCount);
    }

    #endregion
  }
}
