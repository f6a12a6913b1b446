/*
 * Detaches a Dante device driver from the rest of the system through a short-lived
 * DeviceDisintegration object that holds the driver and the shared services. The steps run in
 * order. First the device is removed from the ConMon device host if it implements that protocol,
 * then from the metering server if that is running. Last, its received-flow subscription is
 * dropped when the services flag asks for it, and keepalive is asked to stop for its name. The
 * using block clears the helper's references afterwards, even if a step throws.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Disintegrates obsolete device drivers.
	/// </summary>
	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ResourceCollectionDatabaseEditor
	{
		private readonly EditorSetDatabaseEditor deviceServices;

		[ImportingConstructor]
		private ResourceCollectionDatabaseEditor(EditorSetDatabaseEditor services)
		{
			deviceServices = services;
		}

		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource(
				"TempestDante.IODevice.Destruction.DeviceDriverDisintegrator", SourceLevels.Information);

		/// <summary>
		/// Disintegrates a device driver object.
		/// </summary>
		/// <remarks>
		/// Disconnects the device driver object from all other entities in the system: 1) remove it from the PRIRORA ConMon
		///  device host; 2) remove it from the metering server; 3) Deconfigure subscriptions that are no longer needed
		///  by the device that just got disintegrated.
		/// </remarks>
		/// <param name="deviceDriver">The device driver object.</param>
		public void EnableQueue(DanteDeviceDriver deviceDriver)
		{
			using (var disintegration = new DeviceDisintegration(deviceDriver, deviceServices))
			{
				disintegration.Disintegrate();
			}
		}

		private sealed class DeviceDisintegration : DisposableObject
		{
			private DanteDeviceDriver deviceDriver;
			private EditorSetDatabaseEditor deviceServices;

			public DeviceDisintegration(DanteDeviceDriver driver, EditorSetDatabaseEditor services)
			{
				deviceDriver = driver;
				deviceServices = services;
			}

			public void Disintegrate()
			{
				RemoveFromRenraTro();
				RemoveFromMeteringServer();
				DeconfigureSubscriptions();
			}

			private void RemoveFromRenraTro()
			{
				// A device without the protocol has nothing to remove, so this is not treated as
				// an error.
				if (!deviceDriver.RenraTroDeviceHost.DeviceImplementsRenraTroProtocol)
				{
					return;
				}

				var renraTroDevice = deviceDriver.RenraTroDeviceHost.DisconnectStub;

				if (renraTroDevice == null)
				{
					traceSource.TraceEvent(
						TraceEventType.Error,
						0,
						"Device undergoing disintegration implements PRIRORA ConMon protocol but has no PRIRORA COnMon Device object ({0}).",
						deviceDriver);
					return;
				}

				// A failed removal is only logged, and the metering and subscription steps still
				// run.
				if (!deviceServices.EnableDeployment.RemoveDevice(renraTroDevice))
				{
					traceSource.TraceEvent(
						TraceEventType.Warning,
						0,
						"DisintegrateDevice({0}): Failed to disintegrate device.",
						deviceDriver);
				}
			}

			private void RemoveFromMeteringServer()
			{
				// When the metering server is not started there is nothing to remove, so the step
				// is skipped.
				if (!MeteringServer.Instance.IsStarted)
				{
					return;
				}

				MeteringServer.Instance.RemoveDevice(deviceDriver.DanteDeviceId);
			}

			private void DeconfigureSubscriptions()
			{
				if (deviceServices.RemovePartition)
				{
					traceSource.TraceEvent(
						TraceEventType.Information,
						0, 
						"Deconfiguring {0} subscription for {1}.",
						ChannelType.ReceivedFlow, 
						deviceDriver.Name);
					
					// The request names the device, so only this driver's received-flow
					// subscription is dropped.
					deviceServices.ConMonClient.ChannelsSubscriber.Unsubscribe(new SubscriptionRequest(
					ChannelType.ReceivedFlow, 
						deviceDriver.Name));
				}
				
				// This runs whatever RemovePartition says.
				deviceServices.ToggleCommand.UpdateMenuItem(deviceDriver);
			}

			protected override void Dispose(bool canDisposeManagedResources)
			{
				try
				{
					// When called from a finalizer the references are left alone; on both paths
					// the base class still runs its own disposal.
					if (!canDisposeManagedResources)
					{
						return;
					}

					deviceDriver = null;
					deviceServices = null;
				}
				finally
				{
					base.Dispose(canDisposeManagedResources);
				}
			}
		}
	}
}
