/*
 * Supplies driver extensions for analogue input channels. The static constructor collects the
 * analogue input parameter ids that carry GainCompensationResetterAttribute. JoinAspect gathers
 * switch parameters from every analogue input channel of a driver and registers them with the
 * driver's Peakreduction multi-switch parameter.
 */
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;
namespace PRIRORA.DanteStageBox.Driver
{
/// <summary>
/// Driver Extensions
/// </summary>
internal static partial class AssemblyService
{
static readonly AnalogueInputParameterId[] gainCompensationResetterIds;
static AssemblyService()
{
var attributesById = ContextOptionsStubLoader .DetachBookmark<AnalogueInputParameterId ,
		GainCompensationResetterAttribute>() ;
// Only pairs with a non-null attribute value are kept, so ids without the attribute are left out.
gainCompensationResetterIds = ( from u in attributesById where u . Value != null  select u.Key).ToArray() ;
}
public static void JoinAspect<TDriver>( this TDriver driver) where TDriver :
	global::IODevice.DialogProviderRegistryTree<DeviceParameterId>,
	IHostsDanteDeviceIO
{
var peakReductionDeviceParameter = driver.GetDeviceParameter<
		MultiSwitchStateDeviceParameter>( DeviceParameterId.Peakreduction );
// OfType both filters and casts, so device IO that is not an AudioChannel of
// AnalogueInputParameterId is skipped.
var compensatedDeviceIOCollecltions = driver .DanteDeviceIO .OfType<AudioChannel<AnalogueInputParameterId>> ();
// SelectMany flattens each channel's sequence from UnregisterEditor, so a channel that yields
// nothing adds nothing. ToArray fixes the result before registration.
var switchDeviceParameters = compensatedDeviceIOCollecltions .SelectMany ( UnregisterEditor<TDriver>) .ToArray () ;
peakReductionDeviceParameter.RegisterSwitchParameters( switchDeviceParameters);
}

}
}
