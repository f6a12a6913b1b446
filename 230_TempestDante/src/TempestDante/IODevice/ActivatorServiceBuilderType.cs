/*
 * Exported as one shared DeviceComponentBuilder, it extends the base handling of a device name
 * change: once the base handler has run, it calls EnableAction and then DetachDirectory with the
 * renamed driver on the imported ReferenceProviderBuilderType.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace PRIRORA.TempestDante.IODevice
{
	[Export(typeof(DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ActivatorServiceBuilderType
		: DeviceComponentBuilder
	{
		readonly ReferenceProviderBuilderType lastSyncObject;

		[ImportingConstructor]
		ActivatorServiceBuilderType
		(
			ReferenceProviderBuilderType parentName
		)
		{
			lastSyncObject = parentName;
		}

		protected override void HandleDeviceNameChanged
		(
			DanteDeviceDriver danteDeviceDriver
		)
		{
			base.HandleDeviceNameChanged(danteDeviceDriver);

			lastSyncObject.EnableAction();
			lastSyncObject.DetachDirectory(danteDeviceDriver);
		}

	}

}
