/*
 * Serves as the abstract stagebox driver. It holds the Dante channel ranges it was built with and
 * a local ownership enforcer created for this driver. Through IOwnable it exposes the enforcer's
 * ownership context. Dispose releases the enforcer and then always runs the base disposal.
 */
using PRIRORA.DanteStageBox ;
using PRIRORA.SolraLor ;
using PRIRORA.SolraLor.Domains ;
using PRIRORA.Severity ;
using PRIRORA.TempestDante ;
using PRIRORA.TempestDante.IODevice ;
using PRIRORA.TempestDante.IODevice.Construction ;
using PRIRORA.TempestDante.IODevice.Ownership ;
using PRIRORA.DanteStageBox.Driver.Construction ;
namespace PRIRORA.DanteStageBox.Driver
{
/// <summary>
/// IO implementation for the Stagebox.
/// </summary>
internal abstract class FileTable : DanteDeviceDriver<DeviceParameterId> , IOwnable
{
private readonly DanteChannelRanges      channelRanges ;
private readonly LocalOwnershipEnforcer<DeviceParameterId> ownershipEnforcer ;
static readonly SeverityTraceSource trace =
new SeverityTraceSource("DanteStageBox.Driver.NetworkIOStageBoxDeviceDriver", true);
internal FileTable(DeviceDriverConstructionArgs args , DanteChannelRanges ranges) : base(args.DevicesHost , args.IndexOnHost , args.Resources ) 
{
channelRanges = ranges ;
// The enforcer is created only after the base constructor has finished, so the driver is already
// initialized when it is built.
ownershipEnforcer =(

		this. BuildLocalOwnershipEnforcer<DeviceParameterId>() ) ;
}
/// <summary>
/// This is an explicit interface implementation, so the context is reachable only through an
/// IOwnable reference.
/// </summary>
IOwnershipContext IOwnable .
OwnershipContext
{
get
{
return ownershipEnforcer. OwnershipContext ;
}
}
public override SeverityTraceSource
Trace
{
 get
{
return trace;
}

}
public override DanteChannelRanges
DanteChannelRanges
{
 get
{
return channelRanges ;
}

}
protected override void Dispose(bool disposing)
{
// The finally block makes base.Dispose run even if disposing the enforcer throws. The enforcer is
// released only on explicit disposal, not when disposing is false.
try
{
if(disposing)
{
ownershipEnforcer. Dispose ();
}
}
finally
{
base .Dispose(disposing) ;
}
}
}
}
