/*
 * Maps the two parameters of a Dante module with sample rate conversion, PhaseInvert and
 * ResetSourceFromDefault, both to SwitchParameterFactory. Its id type is separate from the plain
 * Dante module table, which holds only SoloOpen.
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
  /// Parameter factories of the Dante modules with sample rate conversion.
  /// </summary>
  internal class DanteModuleWithSrcParameterFactoryLookup:
    ParameterFactoryLookup<DanteModuleWithSrcParameterId>
  {
    #region Data
    private static readonly Dictionary<DanteModuleWithSrcParameterId, Type> factories =
      new Dictionary<DanteModuleWithSrcParameterId, Type>
      {
        { DanteModuleWithSrcParameterId.PhaseInvert, typeof(SwitchParameterFactory) },
        { DanteModuleWithSrcParameterId.ResetSourceFromDefault, typeof(SwitchParameterFactory) },
      };
    #endregion


    protected override Dictionary<DanteModuleWithSrcParameterId, Type> ParameterFactories
    {
      // Returns the one shared static map.
      get { return factories; }
    }
  }
}
