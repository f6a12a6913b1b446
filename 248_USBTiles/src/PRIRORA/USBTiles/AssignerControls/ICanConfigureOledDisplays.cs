namespace PRIRORA.USBTiles.AssignerControls
{
  /// <summary>
  /// Interface adding OLED protocol configuration facilities.
  /// </summary>
  public interface ICanConfigureOledDisplays
  {
    /// <summary>
    /// Panel LED configuration switch
    /// </summary>
    int ConfigureNextDisplaySwitch { get; }

    /// <summary>
    /// Panel LED reset switch
    /// </summary>
    int ResetAllDisplaysSwitch { get; }

    /// <summary>
    /// Check if index is valid
    /// </summary>
    /// <param name="index">OLED display index</param>
    /// <returns>true if index is valid, false otherwise</returns>
    bool IsValidOledIndex(int index);
  }
}
