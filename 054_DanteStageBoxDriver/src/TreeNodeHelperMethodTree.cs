/*
 * Defines a GPI output channel that reports the Remote ownership domain, unlike the Local domain
 * of the input channels, and carries a local ownership enforcer typed on GPI output parameters.
 * The enforcer is created after the base constructor has built the channel's domains. It is
 * exposed through IOwnable and disposed before the base.
 */
using System;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver;

internal sealed class TreeNodeHelperMethodTree : DanteDeviceIO<GpiOutputParameterId>, IOwnable
{
    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("DanteStageBox.Driver.GpiOutput");

    private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

    public TreeNodeHelperMethodTree(Slot slot, Int32 channelNumber)
        : base(new GpiChannelDomainsBuilder(slot, channelNumber, IoStyle.Output))
    {
        // Built from this after the base constructor has completed, so the enforcer receives a
        // channel whose base part is fully constructed.
        ownershipEnforcer = OwnershipExtensions.BuildLocalOwnershipEnforcer<GpiOutputParameterId>(this);
    }

    public override SeverityTraceSource Trace
    {
        get
        {
            return TraceSource;
        }
    }

    public override DomainId? OwnershipDomainId
    {
        get
        {
            return new DomainId?(DomainId.Remote);
        }
    }

    IOwnershipContext IOwnable.OwnershipContext
    {
        get
        {
            return ownershipEnforcer.OwnershipContext;
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Uses the same ordering as the driver base: the enforcer is released only when disposing,
        // and base.Dispose always runs through finally.
        try
        {
            if (disposing)
            {
                ownershipEnforcer.Dispose();
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }
}
