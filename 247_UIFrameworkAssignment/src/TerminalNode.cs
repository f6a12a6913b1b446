using JetBrains.Annotations;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
  /// <summary>
  /// Provides access to a terminal node in a node tree.
  /// </summary>
  internal class TerminalNode : Node
  {
    private readonly NetworkFunctionId functionId;
    private readonly ControlId controlId;

    /// <summary>
    /// Creates a new terminal node with the provided control and function ids.
    /// </summary>
    /// <param name="controlId">The ControlId of this node.</param>
    /// <param name="functionId">The FunctionId of this node (Optional).</param>
    public TerminalNode(
      [NotNull] ControlId controlId,
      [CanBeNull] NetworkFunctionId functionId = null)
    {
      this.controlId = controlId;
      // Null is allowed; the walk replaces it with a placeholder function id when filling the
      // groups.
      this.functionId = functionId;
    }

    /// <summary>
    /// Gets the control id.
    /// </summary>
    /// <value>The control id.</value>
    public ControlId ControlId => controlId;

    /// <summary>
    /// Gets the function id.
    /// </summary>
    /// <value>The function id.</value>
    public NetworkFunctionId FunctionId => functionId;
  }
}
