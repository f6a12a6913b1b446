namespace ConsoleIO
{
  /// <summary>
  /// Provides a generic observer integration interface for SubHost implementations.
  /// </summary>
  internal interface ISubHostSlot
  {
    /// <summary>
    /// Together with SlotIndex, locates a single slot within one sub-host type.
    /// </summary>
    PRIRORA.ConsoleIO.SubHostID SubHostId { get; } //needed for monitoring availible slot resources
    int SlotIndex { get; }
    string SlotName { get; }
  }
}
