namespace PRIRORA.IOCard
{
    using System;
    using System.Linq;
    using PRIRORA.IOCard.Adc;
    using PRIRORA.IODevice.Parameter;

    /// <summary>
    /// A gain offset parameter whose value follows the confirmed values of its offsetting parameters.
    /// </summary>
    internal sealed class ConfirmedGainOffsetParameter : GainOffsetParameter
  {
    public ConfirmedGainOffsetParameter([NotNull] IHostsDeviceParameters host)
			: base(host)
    {
    }

    /// <inheritdoc />
    public override String Name { get { return ParameterId.AchievedGainOffset.ToString(); } }

    /// <inheritdoc />
    protected override void AttachValueChangedHandler(DeviceParameter<Boolean> deviceParameter)
    {
      // Follows confirmed updates only, so requested but unconfirmed changes do not move the
      // offset.
      deviceParameter.ConfirmedValueUpdated += OnConfirmedValueUpdated;
    }

    /// <inheritdoc />
    protected override Boolean SelectValue(DeviceParameter<Boolean> deviceParameter)
    {
      // The confirmed value, rather than the requested one, decides each offsetter's contribution.
      return deviceParameter.ConfirmedFormattedValue;
    }

    // ReSharper disable UnusedParameter.Local
    private void OnConfirmedValueUpdated([NotNull]Object sender, [NotNull]EventArgs e)
    // ReSharper restore UnusedParameter.Local
    {
      // Any confirmation recalculates the offset from all offsetters.
      RefreshFormattedValue();
    }

	/// <inheritdoc />
    /// <summary>
    /// Only returns <see langword="true"/> if all <see cref="GainOffsetParameter.OffsettingParameters"/> have a
    /// <see cref="DeviceParameter{TNative,TFormatted}.ConfirmedFormattedValue"/> or <see cref="GainOffsetParameter.OffsettingParameters"/> is empty.
    /// </summary>
    protected override Boolean ValidateOffsetters(
      [NotNull] [ItemNotNull] System.Collections.Generic.Dictionary<DeviceParameter<Boolean>, double> offsettingParameters)
    {
      // each parameter must has a received value.
      return offsettingParameters.Keys.All(parameter => parameter.ReceivedAnyConfirmedValue);
    }
  }
}
