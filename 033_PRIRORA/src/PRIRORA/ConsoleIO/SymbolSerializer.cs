namespace PRIRORA.ConsoleIO
{
  /// <summary>
  /// Exposes a sub-host id together with the slot index and slot name it refers to.
  /// </summary>
  internal interface SymbolSerializer
  {
    /// <summary> Gets the raw id. </summary>
    SubHostID SubHostId { get; }

    /// <summary> Gets the slot index. </summary>
    int SlotIndex { get; }

    /// <summary> Gets the name of the slot. </summary>
    string SlotName { get; }
  }
}
