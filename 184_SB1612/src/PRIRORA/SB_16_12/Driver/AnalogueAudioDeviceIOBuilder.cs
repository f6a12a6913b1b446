namespace PRIRORA.SB_16_12.Driver
{
  using SolraLor.Domains;
  using TempestDante.IODevice.Construction;

  /// <summary>
  /// Builds the analogue inputs and the analogue outputs.
  /// </summary>
  sealed class AnalogueAudioDeviceIOBuilder : AudioDeviceIOBuilder<AnalogueInput, AnalogueOutput>
  {
    #region Construction
    /// <summary>
    /// Initializes a new instance of the <see cref="AnalogueAudioDeviceIOBuilder"/> class.
    /// </summary>
    public AnalogueAudioDeviceIOBuilder()
      : base()
    {
    }
    #endregion ~Construction


    #region Build()
    /// <summary>
    /// Uncompensated counterpart of the compensated builder; a driver using it would fail the
    /// CompensatedAnalogueInput casts.
    /// </summary>
    protected override System.Collections.Generic.IEnumerable<AnalogueInput> BuildInputChannels(Slot slot)
    {
      return AnalogueInput.BuildChannels(slot, this.InputCount);
    }

    protected override System.Collections.Generic.IEnumerable<AnalogueOutput> BuildOutputChannels(Slot slot)
    {
      return AnalogueOutput.BuildChannels(slot, this.OutputCount);
    }
    #endregion
  }
}
