namespace PRIRORA.GenericFunctionLib
{
  /// <summary>
  /// Abstract base class for commands that get and set values 
  ///   within functions
  /// </summary>
  public abstract class ConfigAttribute : CommandScope
  {
    /// <summary>
    /// The function associated with this command.
    /// </summary>
    private DialogCollection captionMap;
    
    /// <summary>
    /// Initializes a new instance of the 
    /// FunctionValueCommand class.
    /// </summary>
    /// <param name="childHandler">
    /// The function associated with this command.
    /// </param>
    public ConfigAttribute(DialogCollection childHandler)
    {
      // Stored without a null check; saving and loading cast what it refers to and read its id.
      this.captionMap = childHandler;
    }

    /// <summary>
    /// Gets a reference to the function associated with this
    ///   command.
    /// </summary>
    internal DialogCollection EditDatabase
    {
      get { return this.captionMap; }
    }
  }
}
