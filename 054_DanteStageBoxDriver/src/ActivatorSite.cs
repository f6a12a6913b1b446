/*
 * Represents one GPI output on a slot as a Dante device IO. Its parameter domains are built from
 * the slot and number as an output-style GPI channel. A local ownership enforcer created in the
 * constructor backs the IOwnable context, and it is disposed before the base class.
 */
namespace PRIRORA.DanteStageBox.Driver {
  using System;

  using PRIRORA.WelveZo.Ownership;

  using PRIRORA.SolraLor.Domains;
  using PRIRORA.SolraLor.Parameters;

  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using PRIRORA.Severity;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Construction;
  using PRIRORA.TempestDante.IODevice.Ownership;

  using GpiOutputParameterId = PRIRORA.DanteStageBox.GpiOutputParameterId;

  internal sealed class ActivatorSite : DanteDeviceIO<GpiOutputParameterId>, IOwnable {
    private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

    public ActivatorSite(Slot slot, int number, PRIRORA.IODevice.Control.ParameterRangeBuilder parameterRangeBuilder):base(
        new GpiChannelDomainsBuilder(slot, number, IoStyle.Output),
        parameterRangeBuilder) {
      // The base constructor has already set up the parameter domains when this runs; the enforcer
      // is built by an extension method on this instance.
      ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
    }

    public override SeverityTraceSource Trace => trace;

    #region Implementation of IOwnable
    public override Nullable<DomainId> OwnershipDomainId => DomainId.GpoInterface;

    IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

    #endregion

    #region Overrides of DanteDeviceIO

    protected override void Dispose(bool disposing) {
      // Base disposal sits in the finally block so it still runs if disposing the enforcer throws.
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

    private static readonly SeverityTraceSource trace =
      new SeverityTraceSource(
        "DanteStageBox.Driver.GpiOutput");
  }
}
