/*
 * Exposes the "+48V" on/off setting as a boolean parameter controller, built on a private generic
 * function that carries the storage, grouping and action-link attributes.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.NetworkTypes;


namespace PRIRORA.ConsoleIO.Control
{
  public sealed class PhantomPowerParameterController : BoolParameterController
  {
    public PhantomPowerParameterController(FunctionId functionId, AutoSection autoSection) : base(new PhantomPowerFunction(functionId, autoSection))
    {}

    #region            Generic Function


    [Storage("Snapshot")]
    [Grouping("Relative")]
    [ActionLinkable(true)]
    private sealed class PhantomPowerFunction : BoolParameterControlBoolGenericFunction
    {
      /// <summary>
      /// The key path is shared by every instance and passed to the base function, together with
      /// the function id and auto section.
      /// </summary>
      private static readonly string[] _keyPath = {"+48V"};

      public PhantomPowerFunction(FunctionId functionId, AutoSection autoSection) : base(functionId, _keyPath, autoSection)
      {}
    }

    #endregion
  }
}
