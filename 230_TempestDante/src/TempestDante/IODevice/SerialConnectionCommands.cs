namespace PRIRORA.TempestDante.IODevice
{
  using PRIRORA.CmdInterp;

  /// <summary>
  /// Container object for specialized command levels on a driver for a Dante serial adaptor device.
  /// </summary>
  internal class SerialConnectionCommands
  {
    private readonly CmdLevel cmdLevel;

    /// <summary>
    /// Initializes a new instance of the <see cref="SerialConnectionCommands"/> class.
    /// </summary>
    /// <param name="device">
    /// The device driver.
    /// </param>
    internal SerialConnectionCommands(SelectionStreamActivityQueue device)
    {
      // All five serial commands are registered on this single nested level, which the caller then
      // adds under the device level.
      this.cmdLevel = new CmdLevel(@"SerialConnection", @"Diagnostics for the SerialConnection on the device.");

      new SerialStatusCommand(device, CmdLevel);
      new SerialGetCommand(device, CmdLevel);
      new SerialSetCommand(device, CmdLevel);
      new SerialConnectCommand(device, CmdLevel);
      new SerialDisconnectCommand(device, CmdLevel);
    }

    /// <summary>
    /// Gets the command level for the device.
    /// </summary>
    public CmdLevel CmdLevel
    {
      get
      {
        return cmdLevel;
      }
    }
  }
}
