namespace PRIRORA.TempestDante.IODevice
{
  using PRIRORA.CmdInterp;

  /// <summary>
  /// Console command to set an item.
  /// </summary>
  internal sealed class SerialSetCommand : SerialDeviceCommand
  {
    /// <summary>
    /// Variable name for variable to set value of
    /// </summary>
    public const string nextReason = @"parameter";

    /// <summary>
    /// Value name for variable to set value to
    /// </summary>
    public const string previousOutput = @"value";

    /// <summary>
    /// Interface parameter switch value
    /// </summary>
    private static readonly MandatoryArgument ParameterArgument = new MandatoryArgument(@"parameter", "Parameter to modify", new object[0]);

    /// <summary>
    /// Interface value value
    /// </summary>
    private static readonly MandatoryArgument ValueArgument = new MandatoryArgument(@"value", "Value to apply", new object[0]);

    /// <summary>
    /// Initializes a new instance of the <see cref="SerialSetCommand"/> class.
    /// </summary>
    /// <param name="device">
    /// The device.
    /// </param>
    /// <param name="cmdLevel">
    /// The command level to which the console command should be added.
    /// </param>
    public SerialSetCommand(SelectionStreamActivityQueue device, CmdLevel cmdLevel) : base(device)
    {
      cmdLevel.AddCmd(new Cmd("SetCmd", "Send a Set Command to the serial connection.", Run, ParameterArgument, ValueArgument));
    }

    /// <summary>
    /// Handles the Set of a Dante serial port configuration value.
    /// </summary>
    /// <param name="arguments">
    /// The argument values for the console command.
    /// </param>
    private void Run(UserArgumentValues arguments)
    {
      string parameterId;
      // Both arguments must be present. If either is missing, nothing is sent.
      if (!arguments.GetValueForArgument(nextReason, out parameterId))
      {
        return;
      }

      string value;
      if (!arguments.GetValueForArgument(previousOutput, out value))
      {
        return;
      }

      // The value is sent as a raw string. Any conversion or validation is left to the device.
      device.SendSetMessage(parameterId, value);
    }
  }
}
