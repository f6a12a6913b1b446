/*
 * Registers a handler tagged "GPIO32" whose override returns a new GPIO32_ViewModel on every call,
 * so built devices never share a view model.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.GPIO32.ViewModels
{
	[DeviceClassification("GPIO32", false)]
	public sealed class GPIO32_ClassificationHandler : DanteDeviceClassificationsHandler
	{
		protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
		{
			return new GPIO32_ViewModel();
		}
	}
}
