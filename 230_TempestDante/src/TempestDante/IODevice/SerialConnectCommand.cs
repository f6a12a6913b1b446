namespace PRIRORA.TempestDante.IODevice
{
  using PRIRORA.CmdInterp;

  /// <summary>
  /// Console command to start serial-port diagnostics.
  /// </summary>
  internal sealed class SerialConnectCommand : SerialDeviceCommand
  {
    /// <summary>
    /// Argument name for serial address field
    /// </summary>
    public const string currentKeywords = @"serverAddress";

    /// <summary>
    /// Argument name for serial port field
    /// </summary>
    public const string timerMap = @"serverPort";

    /// <summary>
    /// Interface server address and port switch value.
    /// </summary>
    private static readonly SwitchValueArgument AddressArgument = new SwitchValueArgument('a', currentKeywords, "Address of the Server", new object[0]);

    /// <summary>
    /// Interface server port number switch value.
    /// </summary>
    private static readonly SwitchValueArgument PortArgument = new SwitchValueArgument('p', timerMap, "Port of the Server", new object[0]);

    /// <summary>
    /// Initializes a new instance of the <see cref="SerialConnectCommand"/> class.
    /// </summary>
    /// <param name="device">
    /// The parent device.
    /// </param>
    /// <param name="cmdLevel">
    /// The command level to which the console command should be added.
    /// </param>
    public SerialConnectCommand(SelectionStreamActivityQueue device, CmdLevel cmdLevel) : base(device)
    {
      cmdLevel.AddCmd(new Cmd("Connect", "Attempt to make a serial connection.", Run, AddressArgument, PortArgument));
    }

    private void Run(UserArgumentValues arguments)
    {
      string address;
      // A missing address falls back to the device's current address.
      if (!arguments.GetValueForArgument(currentKeywords, out address))
      {
        address = device.ConnectionAddress;
      }

      string portString;
      int port;
      // A missing port, or one that does not parse as an integer, falls back to the device's
      // current port. For example, "-p abc" keeps the existing port.
      if (!arguments.GetValueForArgument(timerMap, out portString) || !int.TryParse(portString, out port))
      {
        port = device.ConnectionPort;
      }

      // An existing connection is closed first, so connect always starts from a disconnected
      // state.
      if (device.IsConnected)
      {
        System.Console.WriteLine("Disconnecting from {0}:{1}", device.ConnectionAddress, device.ConnectionPort);
        device.AddMenuItemAndFindStore.ExtractControl(false);
      }

      System.Console.WriteLine("Connecting to {0}:{1}.", address, port);
      // The address and port are stored on the device before connecting, so the status command and
      // later connects use the new endpoint.
      device.ConnectionAddress = address;
      device.ConnectionPort = port;
      device.AddMenuItemAndFindStore.InsertTextFile(address, port);
    }
  }
}
