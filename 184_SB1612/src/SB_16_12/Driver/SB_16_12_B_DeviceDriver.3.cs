/*
 * Defines the SB 16.12 B device driver, which keys its device parameters by
 * CompensatedDeviceParameterId and builds its audio IO through CompensatedAnalogueIOBuilder. After
 * the base class builds and registers IO, it fetches the analogue sub-host collection and hands
 * the device-wide ClearOverloads parameter to every analogue input. RegisterOverloadFlags flattens
 * the per-channel flag parameters into the OverloadFlags logical-OR parameter. A nested Factory
 * creates instances for the B classification from a host and an index on that host.
 */
#region Imports

using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;
using PRIRORA.SB_16_12.Driver.Construction;
using PRIRORA.SB_16_12.Annotations;

#endregion

namespace SB_16_12.Driver
{
  [DeviceClassification("SB 16.12 B", false)]
  [SB_16_12_Specification(16, 0, 0, 0, 0, 0, 0, ImplementsRenraTroProtocol = true)]
  [DeviceContracts]
  internal sealed class SB_16_12_B_DeviceDriver : SB_16_12_DeviceDriverBase<CompensatedDeviceParameterId>
  {
    /// <summary>
    /// Both trace sources are static, so every B driver instance writes to the same named sources.
    /// The info source is created with SourceLevels.Information.
    /// </summary>
    private static readonly SeverityTraceSource trace =
      new SeverityTraceSource("SB_16_12.Driver.SB_16_12_B_DeviceDriver");

    private static readonly SeverityTraceSource infoTrace =
      new SeverityTraceSource("SB_16_12.Driver.SB_16_12_B_DeviceDriver(info)", SourceLevels.Information);

    public SB_16_12_B_DeviceDriver(IHostsDevices host, ushort indexOnHost)
      : base(host, indexOnHost) {}

    public override SeverityTraceSource Trace
    {
      get { return trace; }
    }

    public override SeverityTraceSource InfoTrace
    {
      get { return infoTrace; }
    }

    protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
    {
      return new CompensatedAnalogueIOBuilder();
    }

    /// <summary>
    /// The base build runs first, and only then is the analogue collection looked up by
    /// SubHostId.Analogue and wired for clearing overloads.
    /// </summary>
    protected override void BuildAndRegisterIO(PRIRORA.SolraLor.Domains.Host netHost)
    {
      base.BuildAndRegisterIO(netHost);
      var analogueChannels = GetDeviceIOCollection(SubHostId.Analogue);
      AttachClearOverloads(analogueChannels);
    }

    /// <summary>
    /// Supplies the ownership-state parameter that the base class binds to each channel-switch
    /// input's ownership enforcer.
    /// </summary>
    protected override LocalOwnershipStateDeviceParameter GetOwnershipStateParameter()
    {
      return GetDeviceParameter<LocalOwnershipStateDeviceParameter>(CompensatedDeviceParameterId.OwnershipState);
    }

    public void AttachClearOverloads(DeviceIOCollection analogueChannels)
    {
      PriroraAssert.Assert(analogueChannels != null);
      // Because of the "as" cast, a parameter that is not an IntDeviceParameter becomes null, and
      // that null is still passed to every channel.
      var clearOverloads = ParametersById[CompensatedDeviceParameterId.ClearOverloads] as IntDeviceParameter;

      // Cast throws InvalidCastException at the first input that is not a
      // BookmarkDictionaryGroupAttribute. An empty input list attaches nothing.
      foreach (BookmarkDictionaryGroupAttribute channel in analogueChannels.Inputs.Cast<BookmarkDictionaryGroupAttribute>())
      {
        channel.SelectPathAndClearServer(clearOverloads);
      }
    }

    public void RegisterOverloadFlags(DeviceIOCollection analogueChannels)
    {
      PriroraAssert.Assert(analogueChannels != null);

      // Each channel may contribute several flags, and all of them are concatenated in channel
      // order. For example, 16 inputs with one flag each give an array of 16.
      BoolDeviceParameter<bool>[] overloadFlags =
        analogueChannels.Inputs.Cast<BookmarkDictionaryGroupAttribute>()
          .SelectMany(channel => channel.ClearNodeAndClearServer)
          .ToArray<BoolDeviceParameter<bool>>();

      GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.OverloadFlags)
        .RegisterSwitchParameters(overloadFlags);
    }

    #region Factory

    /// <summary>
    /// Only the B classification is accepted by the constructor, and CreateDevice returns a fresh
    /// driver per host and index.
    /// </summary>
    internal sealed class Factory : EditorAttributeGroupAttribute<SB_16_12_B_DeviceDriver>
    {
      internal Factory(SB_16_12_B_DeviceClassification classification)
        : base(classification)
      {
      }

      protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
      {
        return new SB_16_12_B_DeviceDriver(host, indexOnHost);
      }
    }

    #endregion
  }
}
