/*
 * Maps every parameter id of the compensated device to the factory type that builds its parameter,
 * and hands that map to the PageSetRegistryTree base through TestStream. The MEF Export and Shared
 * creation policy make the container supply one shared instance under the ConfigTypeRegistryTree
 * contract. Peakreduction and SignalOverload both use LogicalOrParameterFactory, and the ownership
 * ids use the ownership parameters' own nested factories.
 */
using PRIRORA.DanteStageBox;
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;
namespace PRIRORA.DanteStageBox.Driver
{
/// <summary>
/// Parameter factory map for the compensated device.
/// </summary>
[Export(typeof (global::IODevice.ConfigTypeRegistryTree))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal class ActivatorService
	:
	global::IODevice.PageSetRegistryTree<CompensatedDeviceParameterId>
{
/// <summary>
/// Gets a dictionary relating each parameter id to its factory type.
/// </summary>
protected override System.Collections.Generic.Dictionary<CompensatedDeviceParameterId, System.Type>
TestStream => factoryTypes;

/// <summary>
/// The map is static, so it is built once per type and TestStream returns this same instance on
/// every call. A duplicate key in the initializer would make Add throw while the type initializes.
/// </summary>
private static readonly System.Collections.Generic.Dictionary<CompensatedDeviceParameterId, System.Type> factoryTypes = new System.Collections.Generic.Dictionary
		<CompensatedDeviceParameterId , System.Type>()
{
	{ CompensatedDeviceParameterId.TetherChannelsOffset , typeof(PRIRORA.TempestDante.IODevice.Construction.IntParameterFactory) } , 
	{ CompensatedDeviceParameterId.LocalDeviceLockState , typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) } , 
	{ CompensatedDeviceParameterId.Peakreduction , typeof(PRIRORA.TempestDante.IODevice.Construction.LogicalOrParameterFactory) } , 
	{ CompensatedDeviceParameterId.SignalOverload , typeof(PRIRORA.TempestDante.IODevice.Construction.LogicalOrParameterFactory) } , 
	{ CompensatedDeviceParameterId.OwnerName , typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) } , 
	{ CompensatedDeviceParameterId.LocalState , typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) } , 
};
}
}
