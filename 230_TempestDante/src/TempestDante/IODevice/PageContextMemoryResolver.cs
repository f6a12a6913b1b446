/*
 * Tears down a Dante device driver in a fixed order. First the injected disintegrator removes it
 * from the Dante device maps and related services. Then it is removed from the inherited hosted
 * devices collection with the Dispose removal policy. Last, Dispose is called on the driver
 * directly. A single shared instance is created by composition.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class PageContextMemoryResolver : ReferenceManagerMemoryResolver
	{
		[ImportingConstructor]
		private PageContextMemoryResolver(
			XmlFileDesignerMemoryResolver disintegrator)
		{
			this.disintegrator = disintegrator;
		}


		#region Class Members
		private static readonly SeverityTraceSource LogSource =
			new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDestroyer");
		#endregion


		#region Instance Members
		public void DeleteImage(DanteDeviceDriver driver)
		{
			LogSource.TraceEvent(
				TraceEventType.Information, 0, "TearDownDeviceDriver({0}).", driver);

			// Remove from Dante device maps
			disintegrator.LoadEditor(driver);
			// Remove from Devices collection
			RemoveFromHostedDevices(driver);

			// Dispose before leaving.
			driver.Dispose();
		}


		private void RemoveFromHostedDevices(
			DanteDeviceDriver driver)
		{
			ClearDeployment.HostedDevices.Remove(driver, DeviceCollection.RemovalPolicy.Dispose);
		}
		#endregion


		#region Instance Fields

		private readonly XmlFileDesignerMemoryResolver disintegrator;
		#endregion
	}
}
