/*
 * Maps the single channel switch input parameter, SoloOpen, to SwitchParameterFactory and exposes
 * that one-entry static map through ParameterFactories, so every instance shares the same
 * dictionary object.
 */
namespace PRIRORA.SB_16_12.Driver
{
  using System;
  using System.Collections.Generic;
  using PRIRORA.IODevice.Control;
  using SolraLor.Domains;
  using TempestDante.IODevice;
  using TempestDante.IODevice.Construction;

  /// <summary>
  /// Parameter factories of the channel switch inputs.
  /// </summary>
  internal sealed class ChannelSwitchInputParameterFactoryLookup:
    ParameterFactoryLookup<ChannelSwitchInputParameterId>
  {
    #region Data
    private static readonly Dictionary<ChannelSwitchInputParameterId, Type> factories =
      new Dictionary<ChannelSwitchInputParameterId, Type>
      {
        { ChannelSwitchInputParameterId.SoloOpen, typeof(SwitchParameterFactory) },
      };
    #endregion


    protected override Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactories
    {
      // Returns the shared static map; an id absent from it has no factory type in this table.
      get { return factories; }
    }
  }
}
