namespace PRIRORA.GenericFunctionLib
{
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// Abstract base class for commands.
  /// </summary>
  public abstract class CommandScope
  {
    /// <summary>
    /// A lock to control the loading of the command.
    /// </summary>
    private bool addressInitialized;

    /// <summary>
    /// The old thread ID.
    /// </summary>
    private int nextReason;

    /// <summary>
    /// Initializes a new instance of the FunctionCommand class.
    /// </summary>
    protected CommandScope()
    {
    }

    /// <summary>
    /// Gets or sets a value indicating whether the command is loading.
    /// </summary>
    public bool Loading
    {
      get { return this.addressInitialized; }

      // Only derived classes can set it; loading code around a write uses it to mark that write as
      // a load.
      protected set { this.addressInitialized = value; }
    }

    /// <summary>
    /// Gets or sets the old thread ID.
    /// </summary>
    public int RecallThreadId
    {
      get { return this.nextReason; }

      // Stored for derived classes; nothing in this type reads it.
      protected set { this.nextReason = value; }
    }

    /// <summary>
    /// Sets the value of the owner without causing a echo from the grouping.
    /// </summary>
    /// <param name="childHandler">
    /// The new value to set.
    /// </param>
    public abstract void BatchBuildView(ValueEventArgs childHandler);
  }
}
