namespace PRIRORA.TempestDante.IODevice
{
  using PRIRORA.CmdInterp;

  /// <summary>
  /// Console command to report serial connection stats.
  /// </summary>
  internal sealed class SerialStatusCommand : SerialDeviceCommand
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SerialStatusCommand"/> class.
    /// </summary>
    /// <param name="device">
    /// The device.
    /// </param>
    /// <param name="cmdLevel">
    /// The command level to which the console command should be added.
    /// </param>
    public SerialStatusCommand(SelectionStreamActivityQueue device, CmdLevel cmdLevel) : base(device)
    {
      cmdLevel.AddCmd(new Cmd("STatus", "Show serial connection state.", Run));
    }

    private void Run()
    {
      System.Console.WriteLine("Serial Connection Allowed = {0} ", device.ConnectionAllowedDebugString);
      System.Console.WriteLine("Serial Connection Status = {0} ({1}:{2})", device.IsConnected ? "Connected" : "Not Connected", device.ConnectionAddress, device.ConnectionPort);

      // The null check guards the retry query. The status lines above print whatever the device
      // reports.
      if ((device.AddMenuItemAndFindStore != null) && device.AddMenuItemAndFindStore.EditPartition())
      {
        System.Console.WriteLine("Serial Connection Retry is In Progress");
      }
    }
  }
}
