namespace PRIRORA.GenericFunctionLib
{
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// Base class for commands, used by for those with
  /// no specific command type to do.
  /// </summary>
  public class ControlEventArgs : CommandScope
  {
    /// <summary>
    /// Initializes a new instance of the OldCommand class.
    /// </summary>
    /// <param name="childHandler">
    /// The function associated with this command.
    /// </param>
    public ControlEventArgs(DialogCollection childHandler)
    {
    }

    /// <summary>
    /// Empty implementation as old commands have no function.
    /// </summary>
    /// <param name="childHandler">
    /// The function value to set in the function being command.
    /// </param>
    public override void BatchBuildView(ValueEventArgs childHandler)
    {
    }
  }
}
