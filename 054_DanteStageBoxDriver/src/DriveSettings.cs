/*
 * Represents one GPI input on a slot as a Dante device IO, building its parameter domains from the
 * slot and number with the input style. Unlike the GPI output type, it creates no ownership
 * enforcer, implements no IOwnable and overrides no ownership domain.
 */
namespace PRIRORA.DanteStageBox.Driver {
  using PRIRORA.DanteStageBox.Driver.Construction;
  using PRIRORA.IODevice.Snapshotting;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.SolraLor.Parameters;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using PRIRORA.Severity;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Construction;

  using GpiInputParameterId = PRIRORA.DanteStageBox.GpiInputParameterId;

  internal sealed class DriveSettings : DanteDeviceIO<GpiInputParameterId> {
    public DriveSettings(Slot slot, int number, PRIRORA.IODevice.Control.ParameterRangeBuilder parameterRangeBuilder):base(
        new GpiChannelDomainsBuilder(slot, number, IoStyle.Input),
        parameterRangeBuilder) {
    }

    public override SeverityTraceSource Trace => trace;

    private static readonly SeverityTraceSource trace =
      new SeverityTraceSource(
        "DanteStageBox.Driver.GpiInput");
  }
}
