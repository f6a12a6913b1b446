/*
 * An assigner function shown as input actions, whose only job is to hand input-action commands to
 * the cue manager.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.CueAutomation
{
  using AudioServer.Common;

  public class InputActionsAssignerFunction : AssignerFunction
  {
    /// <inheritdoc />
    public InputActionsAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
      : base(name, regularity, regular, index, DisplayAs.DisplayAsInputActions)
    {
    }

    /// <summary>
    ///   This must override the base class.
    /// </summary>
    /// <param name="e">The value to input</param>
    protected override void Input(ValueEventArgs e)
    {
      // Values of any other kind are ignored without a trace.
      if (e is InputActionCmdEventArgs inputActionCmdEventArgs)
      {
        CueManager.TheCueManager.ExecuteInputActionCmd(inputActionCmdEventArgs);
      }
    }
  }
}
