/*
 * Undoes a Dante device driver's integration through a short-lived Disintegration object holding
 * the driver and the shared components. The steps run in order. First, the protocol device is
 * removed from PrintPlugin when the driver implements that protocol. Next, the DanteDeviceId is
 * removed from BuildCondition once BuildCondition has started. Then, when UpdateView is set, the
 * driver's name is searched out of the receive-channel subscriber. Last, DeleteAction removes the
 * driver from its parent host. Disposing the Disintegration drops its references.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class XmlFileDesignerMemoryResolver
	{
		[ImportingConstructor]
		private XmlFileDesignerMemoryResolver(
			RegistryDictionaryMemoryResolver components)
		{
			this.components = components;
		}


		private static readonly SeverityTraceSource LogSource =
			new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDisintegrator",
			                        SourceLevels.Information);

		public void LoadEditor(DanteDeviceDriver driver)
		{
			// A new Disintegration per call keeps the state local to one teardown, and the using
			// block clears it even if a step throws.
			using(var _ = new Disintegration(driver, components))
			{
				_.Disintegrate();
			}
		}

		#region Destroyer Delegate
		private sealed class Disintegration : DisposableObject
		{
			private DanteDeviceDriver driver;
			private RegistryDictionaryMemoryResolver components;

			public Disintegration(
				DanteDeviceDriver driver,
				RegistryDictionaryMemoryResolver components)
			{
				this.driver = driver;
				this.components = components;
			}


			public void Disintegrate()
			{
				RemoveRenraTroDevice();
				RemoveFromActionsController();
				RemoveFromSubscriptionsAndHost();
			}


			private void RemoveRenraTroDevice()
			{
				// Drivers without the protocol skip only this step, and the later steps still run.
				if(!driver.RenraTroDeviceHost.
					DeviceImplementsRenraTroProtocol)
				{
					// No Dante Device, nothing to undo.
					return;
				}
				var device = driver.RenraTroDeviceHost.
					JoinVector;
				// A protocol driver with no device object is logged as an Error but does not stop
				// the remaining steps.
				if(device == null)
				{
					// Already destructed?
					LogSource.TraceEvent(
						TraceEventType.Error, 0,
						"Device undergoing disintegration implements PRIRORA ConMon "
							+ "protocol but has no PRIRORA COnMon Device object ({0}).",
						driver);
					return;
				}

				// A false result only produces a Warning, and teardown continues.
				if(!components.PrintPlugin.RemoveDevice(device))
				{
					LogSource.TraceEvent(
						TraceEventType.Warning, 0,
						"DisintegrateDevice({0}): Failed to disintegrate device.",
						driver);
				}
			}


			private void RemoveFromActionsController()
			{
				if(!components.BuildCondition.IsStarted)
				{
					// If not started, then don't bother deleting data point from actions
					// controller.
					return;
				}
				components.BuildCondition.
					RemoveDevice(
						driver.DanteDeviceId);
			}


			private void RemoveFromSubscriptionsAndHost()
			{
				// The subscriber helper is scoped to the Receive channel type and is disposed
				// straight after the name search.
				if(components.UpdateView)
				{
					// Remove driver from list of those having their subscriptions checked.
					using(var _ = new ResourceTableMemoryResolver(
						components.FreeEmulator.ChannelsSubscriber,
											  ChannelType.Receive))
					{
						_.SearchVectorAndJoinDirectory(
							driver.Name);
					}
				}

				// Finally, remove driver from parent device host.
				components.CopyToolbar.
					DeleteAction(driver);
			}


			protected override void Dispose(bool canDisposeManagedResources)
			{
				try
				{
					// References are nulled only on explicit disposal, and the finally block
					// ensures base.Dispose runs even if clearing throws.
					if(canDisposeManagedResources)
					{
						driver = null;
						components = null;
					}
				}
				finally
				{
					base.Dispose(canDisposeManagedResources);
				}
			}
		}

		#endregion


		private readonly RegistryDictionaryMemoryResolver components;
	}
}
