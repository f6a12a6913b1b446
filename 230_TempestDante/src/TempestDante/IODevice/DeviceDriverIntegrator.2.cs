using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Provides integration of device drivers into the environment.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DeviceDriverIntegrator
    {
		private static readonly TraceSource Tracer = new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceDriverIntegrator");

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDriverIntegrator"/> class.
        /// </summary>
        [ImportingConstructor]
        private DeviceDriverIntegrator(AssemblyOptionsConditionInfo environment)
        {
            this.environment = environment;
        }

        /// <summary>
        /// Integrates the device driver into the environment, e.g., into the
        /// network, Dante services and UI.
        /// </summary>
        /// <param name="driver">The device driver.</param>
        /// <param name="origin">The device origin.</param>
        /// <returns>
        /// A value indicating whether the device driver was successfully
        /// integrated into the environment.
        /// </returns>
        public bool Integrate(DanteDeviceDriver driver, DeviceOrigin origin)
        {
            // This check only traces the error and then carries on. A null driver still reaches
            // Integration.
            if (driver == null)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
            }

			using (Integration integration = new Integration(driver, origin, this.environment))
			{
				return integration.Integrate();
			}
        }

        /// <summary>
        /// Applies the browsed device properties to the device driver and
        /// maintains the device driver in the environment.
        /// </summary>
        /// <param name="driver">The device driver.</param>
        /// <param name="properties">The device properties.</param>
        /// <returns>
        /// A value indicating whether the device driver was successfully
        /// maintained in the environment.
        /// </returns>
        public bool IntegrateBrowsedProperties(DanteDeviceDriver driver, BrowsedDeviceProperties properties)
        {
            // Apply the browsed properties before maintenance, because Maintain returns false and
            // does nothing unless the driver counts as browsed.
            driver.QuoteStoreAndDisconnectNetwork(properties);

			using (Maintenance maintenance = new Maintenance(driver, this.environment))
			{
				return maintenance.Maintain();
			}
        }

        // The integration environment.
        private readonly AssemblyOptionsConditionInfo environment;

		/// <summary>
		/// Short-lived helper that holds one driver and its origin for a single Integrate call,
		/// then drops them when disposed.
		/// </summary>
		private sealed class Integration : EphemeralObject
		{
			public Integration(DanteDeviceDriver driver, DeviceOrigin origin, AssemblyOptionsConditionInfo environment)
			{
				if (driver == null)
				{
					DeviceDriverIntegrator.Tracer.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
				}

				if (environment == null)
				{
					DeviceDriverIntegrator.Tracer.TraceEvent(TraceEventType.Error, 0, "Integration Environment is Null.");
				}

				this.driver = driver;
				this.origin = origin;
				this.environment = environment;
			}

			/// <summary>
			/// Integrates the device driver into the environment, e.g., into the
			/// network, Dante services and UI.
			/// </summary>
			/// <returns>
			/// A value indicating whether the device driver was successfully
			/// integrated into the environment.
			/// </returns>
			public bool Integrate()
			{
				// Integration stops here if the driver cannot join the deploy activity, so it is
				// never assigned to a group, added to services or metered.
				if (!driver.IntegrateIntoEnvironment(environment.DeployActivity))
				{
					DeviceDriverIntegrator.Tracer.TraceEvent(TraceEventType.Error, 0, "Device driver for {0} failed to integrate into environment.", new object[]
					{
						driver.Name
					});

					return false;
				}

				// Order matters: the group assignment uses the driver's host address, so the
				// driver must already be integrated into the environment. Maintenance runs last,
				// and only a browsed driver is metered.
				IntegrateIntoNetwork();
				IntegrateIntoServices();

				using (Maintenance maintenance = new Maintenance(driver, environment))
				{
					// The maintenance result is ignored, so an unbrowsed driver still counts as
					// integrated and gets metering on a later browse.
					maintenance.Maintain();
				}

				return true;
			}

			/// <summary>
			/// Assigns the device to its group on the network.
			/// </summary>
			private void IntegrateIntoNetwork()
			{
				// The grouping id depends only on the device origin, so every driver from the same
				// origin goes into the same group.
				GroupingID id = environment.ViewBuilder.GetGroupingId(origin);
				environment.DeployActivity.Services.Get<NetManager>().Domains.AssignToGroup(driver.NetHost.Address, id);
			}

			/// <summary>
			/// Integrates the device into the Dante services and the UI.
			/// </summary>
			private void IntegrateIntoServices()
			{
				environment.ClearForm.HideDisk(driver);

				// Transmit channels are touched only when this environment flag is set. The
				// channel helper is disposed right after the single call.
				if (environment.PrintDrive)
				{
					using (AspectTokenConditionInfo channels = new AspectTokenConditionInfo(environment.ReplaceDockingPane.ChannelsSubscriber, ChannelType.TransmitChannel))
					{
						channels.DisableQueueAndDisconnectNetwork(driver.Name);
					}
				}
			}

			/// <summary>
			/// References are released only on explicit disposal. The base disposal runs even if
			/// clearing them throws.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				try
				{
					if (disposing)
					{
						driver = null;
						environment = null;
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}

			// The device driver being integrated.
			private DanteDeviceDriver driver;

			/// <summary>
			/// The device origin.
			/// </summary>
			private readonly DeviceOrigin origin;

			// The integration environment.
			private AssemblyOptionsConditionInfo environment;
		}

		/// <summary>
		/// Short-lived helper that meters a driver only once it has been browsed. It is created and
		/// disposed for each call.
		/// </summary>
		private sealed class Maintenance : EphemeralObject
		{
			public Maintenance(DanteDeviceDriver driver, AssemblyOptionsConditionInfo environment)
			{
				this.driver = driver;
				this.environment = environment;
			}

			/// <summary>
			/// Maintains the device driver in the environment.
			/// </summary>
			/// <returns>
			/// A value indicating whether the device driver has been browsed
			/// and was therefore maintained in the environment.
			/// </returns>
			public bool Maintain()
			{
				if (!driver.HasBeenBrowsed)
				{
					return false;
				}

				UpdateChannelMetering();

				return true;
			}

			/// <summary>
			/// Updates the channel-metering client for the device driver.
			/// </summary>
			private void UpdateChannelMetering()
			{
				// Metering is skipped quietly while the metering service is stopped. A failed
				// client connection is only traced, and Maintain still returns true.
				if (!environment.PrintPane.IsStarted)
				{
					return;
				}

				DeviceId id = driver.DanteDeviceId;
				if (!environment.PrintPane.ConnectClient(new StubTableConditionInfo(driver, id, driver.DanteChannelRanges)))
				{
					DeviceDriverIntegrator.Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to configure channel metering for Dante device \"{0}\".", new object[]
					{
						driver.Name
					});
				}
			}

			protected override void Dispose(bool disposing)
			{
				try
				{
					if (disposing)
					{
						driver = null;
						environment = null;
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}

			// The device driver being maintained.
			private DanteDeviceDriver driver;

			// The integration environment.
			private AssemblyOptionsConditionInfo environment;
		}
	}
}
