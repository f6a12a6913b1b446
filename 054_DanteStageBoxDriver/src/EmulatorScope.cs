/*
 * Abstract base for device drivers that report a given set of Dante channel ranges and take part
 * in ownership. The constructor hands the host, index and resources from the construction args to
 * the base driver. It keeps the channel ranges for the DanteChannelRanges override and builds a
 * local ownership enforcer that backs the IOwnable context. Disposal releases the enforcer first,
 * then the base driver.
 */
namespace PRIRORA.DanteStageBox.Driver {
  using PRIRORA.DanteStageBox.Driver.Construction;
  using PRIRORA.WelveZo.Ownership;
  using PRIRORA.IODevice.Parameter;
  using PRIRORA.IODevice.Snapshotting;
  using PRIRORA.SolraLor.Parameters;
  using PRIRORA.TempestDante;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Control;
  using PRIRORA.TempestDante.IODevice.Ownership;
  using AnalogueInputParameterId = PRIRORA.DanteStageBox.AnalogueInputParameterId;
  using AnalogueOutputParameterId = PRIRORA.DanteStageBox.AnalogueOutputParameterId;
  using CompensatedAudioInputChannelParameterId =
    PRIRORA.DanteStageBox.CompensatedAudioInputChannelParameterId;
  using DeviceParameterId = PRIRORA.DanteStageBox.DeviceParameterId;
  using GpiInputParameterId = PRIRORA.DanteStageBox.GpiInputParameterId;
  using GpiOutputParameterId = PRIRORA.DanteStageBox.GpiOutputParameterId;

  internal abstract class EmulatorScope<TParameterId>:DanteDeviceDriver<TParameterId>,
                                              IOwnable where
  TParameterId : struct {
    /// <summary>
    /// Returned as is by the DanteChannelRanges override and never replaced after construction.
    /// </summary>
    private readonly DanteChannelRanges channelRanges;
    private readonly LocalOwnershipEnforcer ownershipEnforcer;

    internal EmulatorScope(DeviceDriverConstructionArgs args, DanteChannelRanges channelRanges):base(
        args.DevicesHost, args.IndexOnHost,
        args.Resources) {
      this.channelRanges = channelRanges;

      ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
    }
    #region Implementation of IOwnable
    IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;
    #endregion

    #region Overrides of DanteDeviceDriver
    public override DanteChannelRanges DanteChannelRanges => channelRanges;

    protected override void Dispose(bool disposing) {
      // Base disposal runs in the finally block, so it happens even if the enforcer's disposal
      // throws.
      try {
        if(disposing) {
          ownershipEnforcer.Dispose();
        }
      } finally
      {
        base.Dispose(disposing);
      }
    }
    #endregion
  }
}
