using PRIRORA.UIFramework.Assigner;
using System;
using JetBrains.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// Provides an SDP device for binding to provide the user with information that's been published in the sdp definitions.
  /// </summary>
  public class SdpDeviceViewModel : ContainerViewModel
  {
    private string name = string.Empty;
    private string sessionInformation = string.Empty;
    private string sessionAddress = string.Empty;
    private string sessionId = string.Empty;
    private string sessionNumChannels = string.Empty;
    private string sessionSampleRate = string.Empty;
    private string sessionClockDomain = string.Empty;
    private string primaryDestinationAddress = string.Empty;
    private string secondaryDestinationAddress = string.Empty;

    public SdpDeviceViewModel()
    {
      // Nothing to do
    }

    /// <summary>
    /// string which occurs in the sdp
    /// </summary>
    public string Name
    {
      get => name;
      set
      {
        // Equals is called on the incoming value, so assigning null throws rather than clearing
        // the field.
        if (value.Equals(name)) return;
        name = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// string which occurs in the sdp
    /// </summary>
    public string SessionInformation
    {
      get => sessionInformation;
      set
      {
        if (value.Equals(sessionInformation)) return;
        sessionInformation = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// string which occurs in the sdp
    /// </summary>
    public string SessionAddress
    {
      get => sessionAddress;
      set
      {
        if (value.Equals(sessionAddress)) return;
        sessionAddress = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// string which occurs in the sdp
    /// </summary>
    public string SessionId
    {
      get => sessionId;
      set
      {
        if (value.Equals(sessionId)) return;
        sessionId = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// string which occurs in the sdp
    /// </summary>
    public string SessionNumChannels
    {
      get => sessionNumChannels;
      set
      {
        if (value.Equals(sessionNumChannels)) return;
        sessionNumChannels = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// string which occurs in the sdp
    /// </summary>
    public string SessionSampleRate
    {
      get => sessionSampleRate;
      set
      {
        if (value.Equals(sessionSampleRate)) return;
        sessionSampleRate = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// string which occurs in the sdp
    /// </summary>
    public string SessionClockDomain
    {
      get => sessionClockDomain;
      set
      {
        if (value.Equals(sessionClockDomain)) return;
        sessionClockDomain = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// string which occurs in the sdp
    /// </summary>
    public string PrimaryDestinationAddress
    {
      get => primaryDestinationAddress;
      set
      {
        if (value.Equals(primaryDestinationAddress)) return;
        primaryDestinationAddress = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// string which occurs in the sdp
    /// </summary>
    public string SecondaryDestinationAddress
    {
      get => secondaryDestinationAddress;
      set
      {
        if (value.Equals(secondaryDestinationAddress)) return;
        secondaryDestinationAddress = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// This returns true when any displayed field differs from the incoming information. Every
    /// field is then overwritten, and each setter raises PropertyChanged only for its own changed
    /// value.
    /// </summary>
    public bool Update([NotNull] SdpDeviceInformation sdpDeviceInformation)
    {
      // A sample rate that cannot be converted is shown as an empty string rather than failing.
      var sampleRate = SampleRateHelper.ConvertToSampleRate(sdpDeviceInformation.SessionSampleRate);
      var sessionSampleRate = sampleRate?.ToDescription() ?? string.Empty;
      // The channel count is compared and stored as text; for example, 8 becomes "8".
      var sessionNumChannels = sdpDeviceInformation.SessionNumChannels.ToString();

      // The comparison must run before the assignments below, because afterwards every field would
      // already match.
      var hasChanged =
        !sdpDeviceInformation.Name.Equals(Name)
        || !sdpDeviceInformation.SessionInformation.Equals(SessionInformation)
        || !sdpDeviceInformation.SessionAddress.Equals(SessionAddress)
        || !sdpDeviceInformation.SessionId.Equals(SessionId)
        || !sessionNumChannels.Equals(SessionNumChannels)
        || !sessionSampleRate.Equals(SessionSampleRate)
        || !sdpDeviceInformation.SessionClockDomain.Equals(SessionClockDomain)
        || !sdpDeviceInformation.PrimaryDestinationAddress.Equals(PrimaryDestinationAddress)
        || !sdpDeviceInformation.SecondaryDestinationAddress.Equals(SecondaryDestinationAddress);

      Name = sdpDeviceInformation.Name;
      SessionInformation = sdpDeviceInformation.SessionInformation;
      SessionAddress = sdpDeviceInformation.SessionAddress;
      SessionId = sdpDeviceInformation.SessionId;
      SessionNumChannels = sessionNumChannels;
      SessionSampleRate = sessionSampleRate;
      SessionClockDomain = sdpDeviceInformation.SessionClockDomain;
      PrimaryDestinationAddress = sdpDeviceInformation.PrimaryDestinationAddress;
      SecondaryDestinationAddress = sdpDeviceInformation.SecondaryDestinationAddress;

      return hasChanged;
    }
  }
}
