/*
 * Drives the compensated analogue input channels, keyed by CompensatedAnalogueInputParameterId.
 * Like the plain input driver, it fills its InputName parameter from the browsing channel or falls
 * back to the channel number. It writes the name again whenever the browsing channel is set. It
 * also adds an adjustable offset to the channel number reported through
 * RenraTroComponentsChannelNumber and exposes one latching ResetCompensation flag.
 */
namespace PRIRORA.SB_32_24.Driver {
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;

  using PRIRORA.IODevice.Control;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.SolraLor.Parameters;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using PRIRORA.NetworkTypes.Sockets;
  using PRIRORA.Severity;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Construction;
  using PRIRORA.TempestDante.IODevice.Control;
  using PRIRORA.UtilsLib;

  using SolteRen.RoutingAssigner;

  using PRIRORA.IODevice.Parameter;
  using SolraLor.Parameter;

  internal sealed class CompensatedInputChannelDriver :
    AudioChannel<CompensatedAnalogueInputParameterId>, ITransmittedChannel {
    public static CompensatedInputChannelDriver[] CreateAudioChannels(
      ResourceImporter resourceImporter, Slot parentDomain, ushort numberOfChannels) {
      return Enumerable.Range(1, numberOfChannels).
        Select(channelNumber =>
               new CompensatedInputChannelDriver(parentDomain, channelNumber, resourceImporter.ParameterRangeBuilder)
        ).ToArray();
    }

    private CompensatedInputChannelDriver(Slot domain, int channelNumber, ParameterRangeBuilder rangeBuilder) : base(
      new AudioChannelDomainsBuilder(domain, channelNumber, 1, IoStyle.Input), rangeBuilder) {
      // No browsing channel exists yet at this point, so the channel number is written as the
      // name.
      this.RefreshName();
    }

    private static readonly SeverityTraceSource _trace =
      new SeverityTraceSource("SB_32_24.Driver.CompensatedInputChannelDriver", true);

    /// <summary>
    /// The offset starts at 0, so the reported number matches the base one until the offset is set.
    /// </summary>
    private uint _compensatedChannelsOffset = 0;

    public uint CompensatedChannelsOffset {
      get {
        return this._compensatedChannelsOffset;
      }
      set {
        this._compensatedChannelsOffset = value;
      }
    }

    /// <summary>
    /// For example, a base number of 3 with an offset of 32 reports 35. The sum is computed as a
    /// uint and then cast down, so in an unchecked context it wraps past 65535.
    /// </summary>
    public override ushort RenraTroComponentsChannelNumber {
      get {
        return (ushort) (base.RenraTroComponentsChannelNumber + this.CompensatedChannelsOffset);
      }
    }

    private StringDeviceParameter InputNameParameter {
      get {
        return this.GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.InputName);
      }
    }

    private SolteRen.Browsing.Channel _browsingChannel;

    SolteRen.Browsing.Channel ITransmittedChannel.BrowsingChannel {
      get {
        return this._browsingChannel;
      }
      set {
        this._browsingChannel = value;
        this.RefreshName();
      }
    }

    /// <summary>
    /// If no InputName parameter is found, this does nothing.
    /// </summary>
    public void RefreshName() {
      StringDeviceParameter parameter = this.InputNameParameter;
      if (parameter != null) {
        parameter.ProcessNativeValue(GetName());
      }
    }

    private string GetName() {
      return DanteDeviceIO.GenerateNameFromChannel(this._browsingChannel) ??
             base.Number.ToString(CultureInfo.InvariantCulture);
    }

    public override WelveZo.Ownership.DomainId? OwnershipDomainId {
      get {
        return WelveZo.Ownership.DomainId.ChannelControls;
      }
    }

    /// <summary>
    /// As an iterator, this defers the lookup until enumeration and repeats it on each enumeration.
    /// </summary>
    public IEnumerable<LatchingFlagDeviceParameter> LatchingFlagParameters {
      get {
        yield return this.GetDeviceParameter<LatchingFlagDeviceParameter>(
          CompensatedAnalogueInputParameterId.ResetCompensation);
      }
    }

    public override SeverityTraceSource Trace {
      get {
        return _trace;
      }
    }
  }
}
