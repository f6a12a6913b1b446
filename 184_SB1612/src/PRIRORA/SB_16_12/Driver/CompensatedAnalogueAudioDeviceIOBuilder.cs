namespace PRIRORA.SB_16_12.Driver
{
  using SolraLor.Domains;
  using TempestDante.IODevice.Construction;

  /// <summary>
  /// Builds the compensated analogue inputs and the analogue outputs.
  /// </summary>
  sealed class CompensatedAnalogueAudioDeviceIOBuilder : AudioDeviceIOBuilder<CompensatedAnalogueInput, AnalogueOutput>
  {
    #region Construction
    /// <summary>
    /// Initializes a new instance of the <see cref="CompensatedAnalogueAudioDeviceIOBuilder"/> class.
    /// </summary>
    public CompensatedAnalogueAudioDeviceIOBuilder()
      : base()
    {
    }
    #endregion ~Construction


    #region Build()
    /// <summary>
    /// InputCount and OutputCount come from the base builder; the compensated type is what the B
    /// driver's casts require.
    /// </summary>
    protected override System.Collections.Generic.IEnumerable<CompensatedAnalogueInput> BuildInputChannels(Slot slot)
    {
      return CompensatedAnalogueInput.BuildChannels(slot, this.InputCount);
    }

    protected override System.Collections.Generic.IEnumerable<AnalogueOutput> BuildOutputChannels(Slot slot)
    {
      return AnalogueOutput.BuildChannels(slot, this.OutputCount);
    }
    #endregion
  }
}
