/*
 * Maps GPI input parameter ids to factory types. Only Red is mapped, to SwitchParameterFactory,
 * and the static map reaches the base lookup through ParameterFactories.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver
{
	internal sealed class GpiInputParameterFactoryLookup:
		ParameterFactoryLookup<GpiInputParameterId>
  {
    private static readonly Dictionary<GpiInputParameterId, Type> parameterFactories =
      new Dictionary<GpiInputParameterId, Type>
      {
        {GpiInputParameterId.Red, typeof (SwitchParameterFactory)}
      };

    protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
    {
      get { return parameterFactories; }
    }
  }
}
