/*
 * Tears down a Dante device driver in a fixed order. It first hands the driver to the shared
 * disintegrator, which detaches it from the other services, then removes it from the global
 * hosted-devices collection, and finally disposes it. The class is a shared MEF export, so every
 * importer gets the same instance and the same disintegrator.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Destroys obsolete device drivers.
	/// </summary>
	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class BitmapCollectionDatabaseEditor
	{
		private readonly ResourceCollectionDatabaseEditor deviceDriverDisintegrator;
		
		[ImportingConstructor]
		private BitmapCollectionDatabaseEditor(ResourceCollectionDatabaseEditor disintegrator)
		{
			deviceDriverDisintegrator = disintegrator;
		}

		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDestroyer");

		/// <summary>
		/// Tears down the obsolete device driver.
		/// </summary>
		public void EnableQueue(DanteDeviceDriver deviceDriver)
		{
			traceSource.TraceEvent(TraceEventType.Information, 0, "TearDownDeviceDriver({0}).", deviceDriver);
			
			deviceDriverDisintegrator.EnableQueue(deviceDriver);
			RemoveFromDevicesHost(deviceDriver);
			deviceDriver.Dispose();
		}

		private void RemoveFromDevicesHost(DanteDeviceDriver deviceDriver)
		{
			// DoNotDispose leaves disposal to EnableQueue, which disposes the driver only after
			// the disintegrator and this removal have finished with it.
			DevicesHost.Instance.HostedDevices.Remove(deviceDriver, DeviceCollection.RemovalPolicy.DoNotDispose);
		}
	}
}
