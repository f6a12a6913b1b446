/*
 * Maps each GPI input parameter id to the type of factory that builds it, and hands that table to
 * the ParameterFactoryLookup base through the ParameterFactories override.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
  sealed class GpiInputParameterFactoryLookup : ParameterFactoryLookup<GpiInputParameterId>
  {
    static readonly Dictionary<GpiInputParameterId, Type> factories = new Dictionary<GpiInputParameterId, Type>
    {
      { GpiInputParameterId.LowCut,  typeof(SwitchParameterFactory) },
    };

    protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
    {
      get
      {
        // Returns the one static dictionary, so every instance shares the same table.
        return factories;
      }
    }
  }
}
