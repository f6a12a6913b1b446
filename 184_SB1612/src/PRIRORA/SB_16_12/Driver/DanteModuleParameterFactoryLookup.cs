/*
 * Maps the one Dante module parameter, SoloOpen, to SwitchParameterFactory. The static dictionary
 * is shared by every instance and returned as is by ParameterFactories.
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
  /// Parameter factories of the Dante modules.
  /// </summary>
  internal class DanteModuleParameterFactoryLookup:
    ParameterFactoryLookup<DanteModuleParameterId>
  {
    #region Data
    private static readonly Dictionary<DanteModuleParameterId, Type> factories =
      new Dictionary<DanteModuleParameterId, Type>
      {
        { DanteModuleParameterId.SoloOpen, typeof(SwitchParameterFactory) },
      };
    #endregion


    protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories
    {
      // No copy is made, so all callers see the same entries.
      get { return factories; }
    }
  }
}
