namespace PRIRORA.SB_16_12.Driver
{
  using SolraLor.Domains;
  using TempestDante.IODevice.Construction;

  /// <summary>
  /// Builds the channel switch inputs.
  /// </summary>
  internal sealed class ChannelSwitchInputBuilder: SourceDeviceIOBuilder<ChannelSwitchInput>
  {
    #region Construction
    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelSwitchInputBuilder"/> class.
    /// </summary>
    public ChannelSwitchInputBuilder()
      : base()
    {
    }
    #endregion ~Construction


    #region Build()
    /// <summary>
    /// number is passed straight through; numbering comes from the base builder.
    /// </summary>
    protected override ChannelSwitchInput BuildOne(Slot slot, int number)
    {
      return new ChannelSwitchInput(slot, number);
    }
    #endregion
  }
}
