/*
 * Hooks device drivers into the shared environment supplied at construction, with two entry
 * points. Integrate does the full job for a newly built driver: join the environment, assign a
 * group from the driver's origin, show it in the user interface, then set up channel metering.
 * IntegrateBrowsedProperties applies browsed properties to an existing driver and then runs only
 * the metering step. Each step is done by a short-lived disposable helper that holds the driver
 * and environment and drops both references when disposed. Metering is only configured once the
 * driver reports it has been browsed and the environment's BuildCondition is started.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Integrates device drivers into an environment, and installs additional services
	/// used by a typical integration in the absence of one.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DeviceDriverIntegrator
	{
		/// <summary>
		/// MEF builds the single shared instance through this private constructor, and the
		/// environment it injects is handed to every helper below.
		/// </summary>
		[ImportingConstructor]
		private DeviceDriverIntegrator(RegistryDictionaryMemoryResolver environment)
		{
			this.environment = environment;
		}
		private readonly RegistryDictionaryMemoryResolver environment;

		#region Implementation
		private static readonly TraceSource Tracer = new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceDriverIntegrator");
		/// <summary>
		/// The result is the helper's: false only when the driver fails to join the environment.
		/// The using block disposes the context even if a step throws.
		/// </summary>
		public bool Integrate(DanteDeviceDriver deviceDriver, DeviceOrigin origin)
		{
			if (deviceDriver == null)
			{
				Tracer.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
			}

			using (var integrationContext = new IntegrationContext(deviceDriver, origin, environment))
			{
				return integrationContext.Integrate();
			}
		}
		#endregion

		#region Implementation of IDeviceDriverIntegrator
		/// <summary>
		/// Properties are applied before the metering helper runs, because that helper checks
		/// HasBeenBrowsed. The result therefore reports only the metering step: false when the
		/// driver still reports not browsed, true otherwise.
		/// </summary>
		public bool IntegrateBrowsedProperties(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedProperties)
		{
			deviceDriver.AllocateAspectAndJoinDirectory(browsedProperties);

			using (var channelMeteringIntegrator = new ChannelMeteringIntegrator(deviceDriver, environment))
			{
				return channelMeteringIntegrator.Integrate();
			}
		}

		/// <summary>
		/// Handles things that require integration of a device driver into an environment.
		/// </summary>
		private sealed class IntegrationContext : DisposableObject
		{
			private DanteDeviceDriver deviceDriver;
			private readonly DeviceOrigin origin;
			private RegistryDictionaryMemoryResolver environment;
			/// <summary>
			/// Null arguments are only traced; construction still goes ahead with them.
			/// </summary>
			public IntegrationContext(DanteDeviceDriver deviceDriver, DeviceOrigin origin, RegistryDictionaryMemoryResolver environment)
			{
				if (deviceDriver == null)
				{
					Tracer.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
				}

				if (environment == null)
				{
					Tracer.TraceEvent(TraceEventType.Error, 0, "Integration Environment is Null.");
				}

				this.deviceDriver = deviceDriver;
				this.origin = origin;
				this.environment = environment;
			}

			public bool Integrate()
			{
				// If joining the environment's ListFile fails, grouping, the user interface and
				// metering are all skipped and false is returned.
				if (!deviceDriver.IntegrateIntoEnvironment(environment.ListFile))
				{
					Tracer.TraceEvent(TraceEventType.Error, 0, "Device driver for {0} failed to integrate into environment.", deviceDriver.Name);
					return false;
				}

				// Put the device in the correct group.
				AssignToGroup();
				IntegrateIntoUserInterface();

				// The metering result is ignored here, so an unbrowsed driver still counts as
				// integrated and true is returned.
				using (var deviceChannelMeteringIntegrator = new ChannelMeteringIntegrator(deviceDriver, environment))
				{
					deviceChannelMeteringIntegrator.Integrate();
				}

				return true;
			}

			private void AssignToGroup()
			{
				// The grouping id comes from the driver's origin, for example Offline for drivers
				// built from settings. The cast of NetHost to Domain throws if the host is of any
				// other type.
				GroupingID groupingId = environment.DisposeBitmap.GetGroupingId(origin);
				environment.ListFile.Services.Get<NetManager>().Domains.AssignToGroup(((Domain)deviceDriver.NetHost).Address, groupingId);
			}

			private void IntegrateIntoUserInterface()
			{
				environment.CopyToolbar.ShowPackage(deviceDriver);

				// A receive-channel list entry named after the driver is added only when
				// UpdateView is set, and the resolver is disposed straight after.
				if (environment.UpdateView)
				{
					using (var virtualChannelListIntegrator = new ResourceTableMemoryResolver(environment.FreeEmulator.ChannelsSubscriber, SolteRen.ConMon.ChannelType.Receive))
					{
						virtualChannelListIntegrator.DeployComponentAndJoinDirectory(deviceDriver.Name);
					}
				}
			}
			/// <summary>
			/// References are dropped only on managed disposal; the finally block makes sure base
			/// disposal runs even if clearing throws.
			/// </summary>
			protected override void Dispose(bool canDisposeManagedResources)
			{
				try
				{
					if (canDisposeManagedResources)
					{
						deviceDriver = null;
						environment = null;
					}
				}
				finally
				{
					base.Dispose(canDisposeManagedResources);
				}
			}
		}


		/// <summary>
		/// Handles integrating device driver channel metering.
		/// </summary>
		private sealed class ChannelMeteringIntegrator : DisposableObject
		{
			private DanteDeviceDriver deviceDriver;
			private RegistryDictionaryMemoryResolver environment;
			public ChannelMeteringIntegrator(DanteDeviceDriver deviceDriver, RegistryDictionaryMemoryResolver environment)
			{
				this.deviceDriver = deviceDriver;
				this.environment = environment;
			}

			public bool Integrate()
			{
				// Unbrowsed drivers return false without touching metering.
				if (!deviceDriver.HasBeenBrowsed)
				{
					return false;
				}

				ConfigureChannelMetering();

				return true;
			}

			private void ConfigureChannelMetering()
			{
				// When BuildCondition is not started, the method returns quietly and Integrate
				// still reports true.
				if (!environment.BuildCondition.IsStarted)
				{
					return;
				}

				var deviceId = deviceDriver.DanteDeviceId;

				// A failed client connection is traced but not reported back to the caller.
				if (!environment.BuildCondition.ConnectClient(new DriveAttributeMemoryResolver(deviceDriver, deviceId, deviceDriver.DanteChannelRanges)))
				{
					Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to configure channel metering for Dante device \"{0}\".", deviceDriver.Name);
				}
			}

			protected override void Dispose(bool canDisposeManagedResources)
			{
				try
				{
					if (canDisposeManagedResources)
					{
						deviceDriver = null;
						environment = null;
					}
				}
				finally
				{
					base.Dispose(canDisposeManagedResources);
				}
			}
		}
		#endregion
	}
}
