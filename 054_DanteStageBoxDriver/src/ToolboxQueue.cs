/*
 * Base for transmitted audio channels that keeps the channel's display name in a string parameter
 * supplied by each subclass. Assigning a browsing channel stores it and rebuilds the name. The
 * name comes from that channel or else from the channel number, with a suffix when the instance is
 * flagged as compensated. Ownership is fixed to the audio interface domain for every subclass.
 */
namespace PRIRORA.DanteStageBox.Driver {
  using System;
  using System.Globalization;


  using System.Text;
  using SolteRen.Browsing;
  using PRIRORA.DanteStageBox.Driver.Construction;
  using PRIRORA.WelveZo.Ownership;

  using PRIRORA.SolraLor.Domains;
  using PRIRORA.SolraLor.Parameters;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using PRIRORA.Severity;
  using PRIRORA.TempestDante;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Control;
  using PRIRORA.TempestDante.IODevice.Ownership;

  using PRIRORA.UtilsLib;

  using CompensatedAudioInputChannelParameterId =
      PRIRORA.DanteStageBox.CompensatedAudioInputChannelParameterId;

  internal abstract partial class ToolboxQueue<TParameterId>:AudioChannel<TParameterId>, ITransmittedChannel
      where TParameterId : struct {
    private Channel browsingChannel;
    private readonly bool isCompensated;
    #region Implementation of ITransmittedChannel
    Channel ITransmittedChannel.BrowsingChannel {
      get { return browsingChannel; }
      set {
        browsingChannel = value;
        RefreshName();
      }
    }
    #endregion

    public void RefreshName() {
      StringDeviceParameter nameParameter = ToggleFileAndClonePane;
      // A subclass may return no name parameter; nothing is written then.
      if(nameParameter != null) {
        nameParameter.ProcessNativeValue(BuildName());
      }
    }
    private string BuildName() {
      StringBuilder builder=new StringBuilder();
      string name = DanteDeviceIO.GenerateNameFromChannel(browsingChannel);
      // Falls back to the channel number in invariant culture. Example: number 5, no channel name
      // and the compensated flag set gives "5 (Comp)".
      if (name==null) {
        name = Number.ToString(CultureInfo.InvariantCulture);
      }

      builder.Append(name);
      if(isCompensated) {
        builder.Append(" (Comp)");
      }
      return builder.ToString();
    }

    public sealed override Nullable<DomainId> OwnershipDomainId => DomainId.AudioInterface;

    protected ToolboxQueue(Slot slot, int number, PRIRORA.IODevice.Control.ParameterRangeBuilder parameterRangeBuilder):this(slot, number, parameterRangeBuilder, false) {
    }

    protected abstract StringDeviceParameter ToggleFileAndClonePane { get; }
  }
}
