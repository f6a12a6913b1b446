/*
 * Supplies the parameter factory table for Dante module parameters, which the ParameterFactories
 * override returns to the ParameterFactoryLookup base.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
  internal class FileOptionsDirectoryManager : ParameterFactoryLookup<DanteModuleParameterId>
  {
    public FileOptionsDirectoryManager()
    {
    }

    /// <summary>
    /// Holds a single entry, with RedundancyStatus built by SwitchParameterFactory. Any other
    /// DanteModuleParameterId has no factory in this table, and the static table is shared by every
    /// instance.
    /// </summary>
    private static readonly Dictionary<DanteModuleParameterId, Type> factoryTypes = new Dictionary<DanteModuleParameterId, Type>()
    {
      {
        DanteModuleParameterId.RedundancyStatus,
        typeof (SwitchParameterFactory)
      }
    };

    protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories
    {
      get
      {
        return FileOptionsDirectoryManager.factoryTypes;
      }
    }
  }
}
