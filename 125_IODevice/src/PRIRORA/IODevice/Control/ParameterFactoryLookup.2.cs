/*
 * Abstract lookup base without a type argument that declares a Type getter, FindStore, and a
 * method mapping a name to a Type; both are internal abstract, so an implementation must be able
 * to see internal members.
 */
using System;

using PRIRORA.IODevice.Behaviours;
using Util = PRIRORA.Utils;

using PRIRORA.IODevice.Parameter;


namespace PRIRORA.IODevice.Control
{
  // class ParameterFactoryLookup

  public abstract class ParameterFactoryLookup
  {
    #region instance constructor

    protected ParameterFactoryLookup
    (
    ) : base ( )
    {
    }

    #endregion
    #region to be implemented properties

    internal abstract Type FindStore
    {
      get;
    }

    #endregion
    #region instance methods

    internal abstract Type BuildAssistant
    (
      String name
    )
    ;

    #endregion
  }
}
