/*
 * A shared device component builder that extends name-change handling: after the base handling
 * runs, it calls HideStream and then ResolveDatabase for the renamed driver on the imported
 * outline service.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
	[Export(typeof(DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class AssistantListActivityService : DeviceComponentBuilder
	{
		private readonly OutlineServiceActivityService outlineService;

		[ImportingConstructor]
		private AssistantListActivityService(OutlineServiceActivityService service)
		{
			outlineService = service;
		}

		protected override void HandleDeviceNameChanged(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceNameChanged(danteDeviceDriver);
			outlineService.HideStream();
			outlineService.ResolveDatabase(danteDeviceDriver);
		}
	}
}
