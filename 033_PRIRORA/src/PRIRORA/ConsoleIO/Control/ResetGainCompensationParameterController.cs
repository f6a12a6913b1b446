/*
 * Exposes the "RCmp" reset as a boolean parameter controller whose function does no storage and
 * uses master-sets-slaves grouping. Because it sets itself back to false after each hardware
 * update, it works as a one-shot trigger.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.NetworkTypes;


namespace PRIRORA.ConsoleIO.Control
{
  public sealed class ResetGainCompensationParameterController : BoolParameterController
  {
    public ResetGainCompensationParameterController(FunctionId functionId, AutoSection autoSection) : base(new ResetGainCompensationFunction(functionId, autoSection))
    {}

    #region            Generic Function


    [Storage("None")]
    [Grouping("MasterSetsSlaves")]
    private sealed class ResetGainCompensationFunction : BoolParameterControlBoolGenericFunction
    {
      private static readonly string[] _keyPath = { "RCmp", "Reset Gain Compensation" };

      public ResetGainCompensationFunction(FunctionId functionId, AutoSection autoSection) : base(functionId, _keyPath, autoSection)
      {}

      protected override void UpdateHardware()
      {
        base.UpdateHardware();

        // Once a true value has reached the hardware through the base call, the function clears
        // itself to false. That way each later true is a new reset request.
        if(CurrentBoolValue.BoolValue)
        {
          SetValue(BoolValueEventArgs.False);
        }
      }
    }

    #endregion
  }
}
