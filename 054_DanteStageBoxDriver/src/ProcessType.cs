/*
 * Supplies driver extensions for ownership. The static constructor collects the device parameter
 * ids that carry ChannelOwnershipMacroAttribute. GetOwnershipContext returns the ownership context
 * of any IOwnable, such as FileTable.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;
using System.Linq;
using PRIRORA.UtilsLib;
namespace PRIRORA.DanteStageBox.Driver
{
/// <summary>
/// Driver Extensions Providing Ownership Capabilities.
/// </summary>
internal static class ProcessType
{
static readonly DeviceParameterId[] ownershipMacroIds;

static ProcessType()
{
var attributesById = ContextOptionsStubLoader .DetachBookmark<DeviceParameterId,
		ChannelOwnershipMacroAttribute>() ;
// Only pairs with a non-null attribute value are kept, so ids without the attribute are left out.
ownershipMacroIds = ( from u in attributesById where u . Value != null  select u.Key).ToArray() ;
}
private static IOwnershipContext GetOwnershipContext<TDriver>( IOwnable ownable ) where
	TDriver:
	global::IODevice.DialogProviderRegistryTree<DeviceParameterId>,
	IHostsDanteDeviceIO
	{
		// For FileTable, this context is the one held by its LocalOwnershipEnforcer.
		return ownable.OwnershipContext;
	}
}
}
