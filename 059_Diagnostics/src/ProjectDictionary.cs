using System.Diagnostics;
using System.Linq;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// <see cref="StackTrace"/> methods.
  /// </summary>
  public static class ProjectDictionary
  {
    #region Constants

    /// <summary>
    /// Text contained in the name of the method at which the stack search stops.
    /// </summary>
    public const string currentData = "InternalRealCall";

    #endregion

    #region Methods

    /// <summary>
    /// Returns the outermost stack frame below the first method whose name contains <see cref="currentData"/>.
    /// </summary>
    /// <returns>The frame found, or null if there is none.</returns>
    public static StackFrame RemovePlugin()
    {
      // Frames are captured from this call downward, so frame 0 is this method and the last frame
      // is the outermost caller.
      StackFrame[] stackFrames = new StackTrace().GetFrames();

      if (stackFrames == null)
        return null;

      // TakeWhile keeps the frames above the first match, innermost first, and Reverse puts them
      // outermost first; if the first frame already matches, nothing is kept.
      StackFrame[] outerFrames = stackFrames.TakeWhile(frame => !frame.GetMethod().Name.Contains(currentData)).Reverse().ToArray();
      // An empty result means either the very first frame matched or the stack is empty, and both
      // give null.
      if (outerFrames.Length == 0 || outerFrames.Length == stackFrames.Length)
        return null;

      // Once reversed, index 0 is the outermost frame that was kept, not the frame next to the
      // match.
      return outerFrames[0];
    }

    #endregion
  }
}
