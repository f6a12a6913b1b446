namespace PRIRORA.ConsoleIO
{
  /// <summary>
  /// SubHost consumers provide their own label.
  /// </summary>
  public interface ILabelsSubHost
  {
    /// <summary>
    /// Identifies which sub-host type this label belongs to.
    /// </summary>
    SubHostID SubHostId { get; }

    string Title { get; }
    string ShortName { get; }
  }
}
