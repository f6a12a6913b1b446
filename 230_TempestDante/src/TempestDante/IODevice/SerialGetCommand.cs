namespace PRIRORA.TempestDante.IODevice
{
  using PRIRORA.CmdInterp;

  /// <summary>
  /// Console command to get an item.
  /// </summary>
  internal sealed class SerialGetCommand : SerialDeviceCommand
  {
    /// <summary>
    /// Variable name for variable to get value of
    /// </summary>
    public const string nextReason = @"parameter";

    /// <summary>
    /// Interface parameter switch value
    /// </summary>
    private static readonly MandatoryArgument ParameterArgument = new MandatoryArgument(@"parameter", "Parameter to query", new object[0]);

    /// <summary>
    /// Initializes a new instance of the <see cref="SerialGetCommand"/> class.
    /// </summary>
    /// <param name="device">
    /// The device.
    /// </param>
    /// <param name="cmdLevel">
    /// The command level to which the console command should be added.
    /// </param>
    public SerialGetCommand(SelectionStreamActivityQueue device, CmdLevel cmdLevel) : base(device)
    {
      // This command only sends the request. Any reply is expected on the SerialConnection verbose
      // trace, not on the console.
      cmdLevel.AddCmd(new Cmd("GetCmd", "Send a Get Command to the serial connection. (Response data should be on SerialConnection Verbose trace)", Run, ParameterArgument));
    }

    /// <summary>
    /// Handles the getting of a Dante serial port configuration value.
    /// </summary>
    /// <param name="arguments">
    /// The argument values for the console command.
    /// </param>
    private void Run(UserArgumentValues arguments)
    {
      string parameterId;
      // The argument is mandatory, but a missing value still returns without sending anything.
      if (!arguments.GetValueForArgument(nextReason, out parameterId))
      {
        return;
      }
      
      // The parameter id is passed on as typed, with no local check.
      device.SendGetMessage(parameterId);
    }
  }
}
