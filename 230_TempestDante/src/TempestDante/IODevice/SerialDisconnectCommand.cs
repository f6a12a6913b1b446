namespace PRIRORA.TempestDante.IODevice
{
  using PRIRORA.CmdInterp;

  /// <summary>
  /// Console command to disconnect from a device.
  /// </summary>
  internal sealed class SerialDisconnectCommand : SerialDeviceCommand
  {

    /// <summary>
    /// Initializes a new instance of the <see cref="SerialDisconnectCommand"/> class.
    /// </summary>
    /// <param name="device">
    /// The device.
    /// </param>
    /// <param name="cmdLevel">
    /// The command level to which the console command should be added.
    /// </param>
    public SerialDisconnectCommand(SelectionStreamActivityQueue device, CmdLevel cmdLevel) : base(device)
    {
      cmdLevel.AddCmd(new Cmd("Disconnect", "Attempt to destroy a serial connection.", Run));
    }

    private void Run()
    {
      // Running this when no connection is open does nothing and prints nothing.
      if (device.IsConnected)
      {
        System.Console.WriteLine("Disconnecting from {0}:{1}", device.ConnectionAddress, device.ConnectionPort);
        device.AddMenuItemAndFindStore.ExtractControl(false);
      }
    }

  }
}
