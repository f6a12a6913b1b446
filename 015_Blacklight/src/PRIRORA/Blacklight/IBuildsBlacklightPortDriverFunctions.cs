namespace PRIRORA.Blacklight
{
  using PRIRORA.BulkIO;

  using PRIRORA.NetworkTypes.IODevice;

  /// <summary>
  /// A PortDriver builder
  /// </summary>
  public
      interface IBuildsBlacklightPortDriverFunctions
  {
    /// <summary>
    /// Builds a RequestedModeFunction.
    /// </summary>
    IProvidesBlacklightPortMode BuildRequestedBlacklightPortModeFunction();

    /// <summary>
    /// Builds a ConfiguredModeFunction.
    /// </summary>
    IProvidesBlacklightPortMode BuildConfiguredBlacklightPortModeFunction();

    /// <summary>
    /// Builds the mode is in conflict function.
    /// </summary>
    void BuildModeIsInConflictFunction();
  };
}
