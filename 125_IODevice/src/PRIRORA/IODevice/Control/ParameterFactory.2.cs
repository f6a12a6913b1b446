/*
 * Abstract base for objects that produce a DeviceParameter.
 */
using PRIRORA.IODevice.Behaviours;
using Util = PRIRORA.Utils;

using PRIRORA.IODevice.Parameter;


namespace PRIRORA.IODevice.Control
{
  // class ParameterFactory

  public abstract class ParameterFactory
  {
    #region instance constructor

    protected ParameterFactory
    (
    ) : base ( )
    {
    }

    #endregion
    #region instance methods

    /// <summary>
    /// Because it is protected, only ParameterFactory subclasses can call it, and each must turn a
    /// context and behaviour objects into a parameter.
    /// </summary>
    protected abstract DeviceParameter Build
    (
      ParameterContext context,
      object[] behaviours
    )
    ;

    #endregion
  }
}
