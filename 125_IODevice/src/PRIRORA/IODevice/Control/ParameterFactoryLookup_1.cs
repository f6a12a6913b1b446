/*
 * Generic lookup base whose type argument must be a struct; subclasses supply a dictionary from
 * TEnum values to Type objects, visible to subclasses and to this assembly.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Behaviours;
using Util = PRIRORA.Utils;

using PRIRORA.IODevice.Parameter;


namespace PRIRORA.IODevice.Control
{
  // class ParameterFactoryLookup<TEnum>

  public abstract class ParameterFactoryLookup<TEnum>

  where TEnum : struct
  {
    #region instance constructors

    protected ParameterFactoryLookup
    (
    ) : base ( )
    {
    }

    #endregion
    #region to be implemented properties

    protected internal abstract Dictionary<TEnum, Type> ParameterFactories
    {
      get;
    }

    #endregion
  }
}
