/*
 * An assigner function shown as output actions that forwards two kinds of input to the cue
 * manager: output-action commands, and fire-point changes for one output action of a cue.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.CueAutomation
{
  using AudioServer.Common;

  public class OutputActionsAssignerFunction : AssignerFunction
  {
    /// <inheritdoc />
    public OutputActionsAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
      : base(name, regularity, regular, index, DisplayAs.DisplayAsOutputActions)
    {
    }

    /// <summary>
    ///   This must override the base class.
    /// </summary>
    /// <param name="e">The value to input</param>
    protected override void Input(ValueEventArgs e)
    {
      // Commands are handled first and return; a value of neither kind is ignored.
      if (e is OutputActionCmdEventArgs outputActionCmdEventArgs)
      {
        CueManager.TheCueManager.ExecuteOutputActionCmd(outputActionCmdEventArgs);
        return;
      }

      // The fire point is applied to the output action at OutputActionIndex of the cue identified
      // by UniqueId.
      if (e is SetOutputActionFirePointValueEventArgs fireInfo)
      {
        CueManager.TheCueManager.SetCueOutputActionFirePoint(fireInfo.UniqueId, fireInfo.OutputActionIndex,
          fireInfo.FirePoint);
      }
    }
  }
}
