/*
 * Drives the SB 16.12 B variant: it builds compensated analogue inputs and analogue outputs for
 * the Main sub-host, and keys its device-wide parameters by CompensatedDeviceParameterId. After
 * the base has built and attached the IO, it gives the AnyLatchedFaults parameter to every
 * compensated input and feeds all of their solo switches into the AnySolo logical-or parameter.
 * The nested DeviceFactory creates one driver per host slot.
 */
namespace PRIRORA.SB_16_12.Driver
{
  using System.Diagnostics;
  using System.Linq;
  using PRIRORA.IODevice;
  using PRIRORA.IODevice.Parameter;
  using SolraLor.Domains;
  using TempestDante.IODevice;
  using TempestDante.IODevice.Construction;
  using TempestDante.IODevice.Ownership;
  using TempestDante.IODevice.Ownership.Control;
  using UtilsLib;
  using NetworkTypes.IODevice;
  using SB_16_12;
  using SB_16_12.Annotations;
  using Severity;
  using Control = TempestDante.IODevice.Control;

  /// <summary>
  /// Device driver for the SB 16.12 B.
  /// </summary>
  [DeviceContracts]
  [SB_16_12_Specification(
    analogueInputCount: 16,
    ImplementsRenraTroProtocol = true)]
  [DeviceClassification("SB 16.12 B", false)]
  internal sealed class SB_16_12_B_DeviceDriver
    : SB_16_12_DeviceDriverBase<CompensatedDeviceParameterId>
  {
    #region Data
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_B_DeviceDriver");
    /// <summary>
    /// Both trace sources are static, so every SB 16.12 B driver writes to the same two sources;
    /// the second one is created at Information level.
    /// </summary>
    private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_B_DeviceDriver(info)", SourceLevels.Information);
    #endregion ~Data


    #region Constructors
    /// <summary>
    /// Construction.
    /// </summary>
    /// <param name="host">Host layout</param>
    /// <param name="slot">Host slot</param>
    public SB_16_12_B_DeviceDriver(IHostsDevices host, ushort slot)
      : base(host, slot)
    {
    }
    #endregion ~Constructors


    #region Tracing
    public override SeverityTraceSource Trace
    {
      get { return trace; }
    }

    public override SeverityTraceSource InfoTrace
    {
      get { return infoTrace; }
    }
    #endregion ~Tracing


    #region Construction
    /// <summary>
    /// This builder makes the Main inputs CompensatedAnalogueInput. The casts in both Register
    /// methods rely on that and would throw InvalidCastException during enumeration if another
    /// builder were returned.
    /// </summary>
    protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
    {
      return new CompensatedAnalogueAudioDeviceIOBuilder();
    }

    protected override void BuildAndRegisterIO(Host netHost)
    {
      // The base builds and attaches the IO first, so the Main collection exists when the next
      // line fetches it.
      base.BuildAndRegisterIO(netHost);
      DeviceIOCollection analogueIO = this.GetDeviceIOCollection(SubHostId.Main);
      this.RegisterAnyLatchedFaultsParameter(analogueIO);
      this.RegisterSoloSwitchParameters(analogueIO);
    }

    protected override LocalOwnershipStateDeviceParameter GetLocalOwnershipStateParameter()
    {
      // Reads LocalOwnershipState from this driver's own id set; the base uses it to put the
      // channel switch inputs and Dante modules under local ownership.
      return this.GetDeviceParameter<LocalOwnershipStateDeviceParameter>(CompensatedDeviceParameterId.LocalOwnershipState);
    }

    /// <summary>
    /// Hands the device wide latched fault parameter to every compensated analogue input.
    /// </summary>
    /// <param name="analogueIO">Analogue IO of the device</param>
    public void RegisterAnyLatchedFaultsParameter(DeviceIOCollection analogueIO)
    {
      PriroraAssert.Assert(analogueIO != null);
      // Every input gets the same parameter object. If the stored parameter is not an
      // IntDeviceParameter, the as cast yields null and each input receives null.
      Control.IntDeviceParameter anyLatchedFaults = this.ParametersById[CompensatedDeviceParameterId.AnyLatchedFaults] as Control.IntDeviceParameter;
      foreach (CompensatedAnalogueInput input in analogueIO.Inputs.Cast<CompensatedAnalogueInput>())
      {
        input.RegisterAnyLatchedFaultsParameter(anyLatchedFaults);
      }
    }

    /// <summary>
    /// Combines the solo switches of all compensated analogue inputs into the device wide solo flag.
    /// </summary>
    /// <param name="analogueIO">Analogue IO of the device</param>
    public void RegisterSoloSwitchParameters(DeviceIOCollection analogueIO)
    {
      PriroraAssert.Assert(analogueIO != null);
      // ToArray runs the casts and the flattening right away, keeping inputs in collection order
      // with each input's switches together.
      BoolDeviceParameter<bool>[] soloSwitches = analogueIO.Inputs.Cast<CompensatedAnalogueInput>()
        .SelectMany(input => input.SoloSwitchParameters)
        .ToArray();
      this.GetDeviceParameter<Control.LogicalOrDeviceParameter>(CompensatedDeviceParameterId.AnySolo).RegisterSwitchParameters(soloSwitches);
    }
    #endregion ~Construction


    #region Factory
    internal sealed class DeviceFactory
      : SB_16_12_DeviceDriverFactory<SB_16_12_B_DeviceDriver>
    {
      internal DeviceFactory(SB_16_12_B_DeviceClassification classification)
        : base(classification)
      {
      }

      protected override IODevice.DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
      {
        // The slot index on the host becomes the driver's slot.
        return new SB_16_12_B_DeviceDriver(host, indexOnHost);
      }

    }
    #endregion
  }
}
