/*
 * Wraps a DanteDeviceDriver in a short-lived helper bound to the shared environment, runs it once
 * and disposes it, which clears the helper's references. DeleteStore integrates a driver in a
 * fixed order: it integrates the driver into the environment's SplitPackage, assigns its network
 * host to a grouping derived from the device origin, registers it with FindServer, subscribes to
 * its transmit channels when CloseTextFile is set, and then configures metering. AttachDialog
 * applies browsed properties to the driver and then runs only the metering configuration. Metering
 * is set up only for a driver that has been browsed and while the metering server is started.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Integrates Dante device drivers into an environment.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DriveAttributeConditionSet
	{
		#region Private Static Fields

		/// <summary>
		/// Shared by the outer class and both nested helpers, so all their events appear under one
		/// source name.
		/// </summary>
		private static readonly TraceSource Tracer =
			new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceDriverIntegrator");

		#endregion

		#region Private Fields

		/// <summary>
		/// Injected once and passed to every helper this class creates.
		/// </summary>
		private readonly DirectoryOptionsConditionSet environment;

		#endregion

		#region Constructors

		[ImportingConstructor]
		private DriveAttributeConditionSet(DirectoryOptionsConditionSet environment)
		{
			this.environment = environment;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns false only when the driver fails to integrate into the environment. The metering
		/// result is ignored, so a driver that has not been browsed still yields true.
		/// </summary>
		public bool DeleteStore(DanteDeviceDriver deviceDriver, DeviceOrigin deviceOrigin)
		{
			PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");

			if (deviceDriver == null)
				Tracer.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");

			using (var integration = new DeviceDriverIntegration(deviceDriver, deviceOrigin, this.environment))
				return integration.Integrate();
		}

		/// <summary>
		/// Returns the configurator's result: false when the driver has not been browsed, true
		/// otherwise, even if connecting the metering client fails.
		/// </summary>
		public bool AttachDialog(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedDeviceProperties)
		{
			PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
			PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

			// The browsed properties are applied before configuring, so Configure reads the
			// driver's state after this browse.
			deviceDriver.DeployBookmarkAndPublishAssistant(browsedDeviceProperties);

			using (var configurator = new BrowsedDeviceDriverConfigurator(deviceDriver, this.environment))
				return configurator.Configure();
		}

		#endregion

		#region Private Classes

		private sealed class DeviceDriverIntegration : DisposableObject
		{
			#region Private Fields

			private DanteDeviceDriver deviceDriver;
			private readonly DeviceOrigin deviceOrigin;
			private DirectoryOptionsConditionSet environment;

			#endregion

			#region Constructors

			public DeviceDriverIntegration(DanteDeviceDriver deviceDriver, DeviceOrigin deviceOrigin,
				DirectoryOptionsConditionSet environment)
			{
				PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
				PriroraAssert.Assert(environment != null, "environment != null");

				if (deviceDriver == null)
					Tracer.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");

				if (environment == null)
					Tracer.TraceEvent(TraceEventType.Error, 0, "Integration Environment is Null.");

				this.deviceDriver = deviceDriver;
				this.deviceOrigin = deviceOrigin;
				this.environment = environment;
			}

			#endregion

			#region Public Methods

			/// <summary>
			/// Each later step runs only after integration succeeds. On failure the driver is not
			/// grouped, registered, subscribed or metered.
			/// </summary>
			public bool Integrate()
			{
				if (
					!deviceDriver.IntegrateIntoEnvironment(environment.SplitPackage))
				{
					Tracer.TraceEvent(TraceEventType.Error, 0,
						"Device driver for {0} failed to integrate into environment.", deviceDriver.Name);
					return false;
				}
				AssignToGroup();
				RegisterWithEnvironment();

				// The configurator's result is discarded, so a successful integration returns true
				// even when metering is skipped.
				using (var configurator = new BrowsedDeviceDriverConfigurator(deviceDriver, environment
					))
					configurator.Configure();

				return true;
			}

			private void AssignToGroup()
			{
				// The grouping id comes from the device origin and is keyed in the NetManager
				// domains by the driver's host address.
				var groupingId = GroupingIdsProvider.Instance.GetGroupingId(deviceOrigin);
				environment.SplitPackage.Services.Get<NetManager>()
					.Domains.AssignToGroup(deviceDriver.NetHost.Address, groupingId);
			}

			private void RegisterWithEnvironment()
			{
				environment.FindServer.AddAspect(deviceDriver);

				// Transmit channel subscription, requested by driver name, happens only when this
				// environment flag is set.
				if (environment.CloseTextFile)
				{
					Tracer.TraceEvent(TraceEventType.Information, 0,
						"Configuring {0} subscription for {1}.", ChannelType.Transmit, deviceDriver.Name);
					environment.ConMonClient.ChannelsSubscriber.Subscribe(
						new SubscriptionRequest(ChannelType.Transmit, deviceDriver.Name));
				}
			}

			#endregion

			#region DisposableObject

			protected override void Dispose(bool canDisposeManagedResources)
			{
				try
				{
					if (canDisposeManagedResources)
					{
						this.deviceDriver = null;
						this.environment = null;
					}
				}
				finally
				{
					// Runs in finally so the base disposal still happens if clearing the fields
					// throws.
					base.Dispose(canDisposeManagedResources);
				}
			}

			#endregion
		}

		/// <summary>
		/// Used by both entry points. Its work is limited to metering and is skipped for drivers
		/// that have not been browsed.
		/// </summary>
		private sealed class BrowsedDeviceDriverConfigurator : DisposableObject
		{
			#region Private Fields

			private DanteDeviceDriver deviceDriver;
			private DirectoryOptionsConditionSet environment;

			#endregion

			#region Constructors

			public BrowsedDeviceDriverConfigurator(DanteDeviceDriver deviceDriver, DirectoryOptionsConditionSet environment)
			{
				PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
				PriroraAssert.Assert(environment != null, "environment != null");

				this.deviceDriver = deviceDriver;
				this.environment = environment;
			}

			#endregion

			#region Public Methods

			/// <summary>
			/// Returns false only for a driver that has not been browsed. A metering failure is
			/// traced but still returns true.
			/// </summary>
			public bool Configure()
			{
				if (!deviceDriver.HasBeenBrowsed)
				{
					return false;
				}
				ConfigureMetering();

				return true;
			}

			private void ConfigureMetering()
			{
				// Returns without tracing when the metering server is not started, so nothing is
				// recorded for drivers configured before it starts.
				if (!MeteringServer.Instance.IsStarted) return;

				var danteDeviceId = deviceDriver.DanteDeviceId;
				PriroraAssert.Assert(danteDeviceId != null, "danteDeviceId != null");

				// The client is built from the driver, its Dante id and its channel ranges. A
				// refused connection is only traced.
				if (
					!MeteringServer.Instance.ConnectClient(new TemplateSerializerConditionSet(deviceDriver, danteDeviceId,
						deviceDriver.DanteChannelRanges)))
				{
					Tracer.TraceEvent(TraceEventType.Error, 0, 
						"Failed to configure channel metering for Dante device \"{0}\".", deviceDriver.Name);
				}
			}

			#endregion

			#region DisposableObject

			protected override void Dispose(bool canDisposeManagedResources)
			{
				try
				{
					if (canDisposeManagedResources)
					{
						this.deviceDriver = null;
						this.environment = null;
					}
				}
				finally
				{
					base.Dispose(canDisposeManagedResources);
				}
			}

			#endregion
		}

		#endregion
	}
}
