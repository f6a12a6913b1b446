/*
 * Base device driver that keeps the Dante channel ranges it was given and a local ownership
 * enforcer built for itself. It exposes the enforcer's context through IOwnable and releases the
 * enforcer on dispose.
 */
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver;

internal abstract class TeltanexDesignerMethodTree<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable
        where TParameterId : struct
{
    private readonly DanteChannelRanges danteChannelRanges;
    private readonly LocalOwnershipEnforcer ownershipEnforcer;

    internal TeltanexDesignerMethodTree(DeviceDriverConstructionArgs args, DanteChannelRanges channelRanges)
        : base(args.DevicesHost, args.IndexOnHost)
    {
        // Stored as given, without a null check, and returned unchanged by DanteChannelRanges.
        danteChannelRanges = channelRanges;
        ownershipEnforcer = OwnershipExtensions.BuildLocalOwnershipEnforcer<TParameterId>(this);
    }

    IOwnershipContext IOwnable.OwnershipContext
    {
        get
        {
            return ownershipEnforcer.OwnershipContext;
        }
    }

    public override DanteChannelRanges DanteChannelRanges
    {
        get
        {
            return danteChannelRanges;
        }
    }

    protected override void Dispose(bool disposing)
    {
        // base.Dispose runs in finally, so the base class is released even if disposing the
        // enforcer throws. On the finalizer path, only the base runs.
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
