using SolteRen.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Builds <see cref="DanteDeviceDriver">device drivers</see>.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class BrowsedDeviceHandler
	{
		private static readonly TraceSource Tracer = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler", SourceLevels.Warning);

        /// <summary>
        /// The <see cref="BrowsedDeviceDriversUpdater"/>.
        /// </summary>
        [Import]
        private BrowsedDeviceDriversUpdater deviceDriversUpdater;

        /// <summary>
        /// The device-driver builder.
        /// </summary>
        [Import]
        private ControlInvokerConditionInfo deviceDriverBuilder;

        /// <summary>
        /// The list controller.
        /// </summary>
        [Import]
        private MemoryScopeConditionInfo listController;

		/// <summary>
		/// Updates existing device drivers based on the device properties or
		/// builds new device drivers.
		/// </summary>
		/// <param name="device">The device.</param>
		public void UpdateOrBuildDeviceDrivers(Device device)
		{
            UpdateOrBuildOperation operation = new UpdateOrBuildOperation();
			operation.handler = this;
            operation.device = device;

			Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0})", operation.device);

			// Verifies Browsed Device has all the required properties to build a DanteDeviceDriver.
			operation.properties = BrowsedDeviceProperties.FormatLine(operation.device);

			// A device without all required properties is ignored until a later notification
			// brings them. No drivers are updated or built.
			if (operation.properties == null)
            {
				Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Browsing has not provided all required properties; aborting update/build.", operation.device);
				return;
            }

			// The update-or-build work is handed to the list controller as a delegate instead of
			// running inline, and the operation object carries its state.
			listController.ReplaceControl(operation.Run);
		}

		/// <summary>
		/// Creates device drivers using the device properties.
		/// </summary>
		/// <param name="properties">The device properties.</param>
		/// <param name="existingDrivers">The existing device drivers.</param>
		/// <returns>
		/// The set of newly built device drivers.
		/// </returns>
		private HashSet<DanteDeviceDriver> BuildDeviceDrivers(BrowsedDeviceProperties properties, HashSet<DanteDeviceDriver> existingDrivers)
		{
			// Only driver types not already present for the device get built. For example, if
			// existing drivers are of types A and B and the builder offers A, B and C, only C is
			// built.
			Func<Type, bool> isNewDriverType = new DriverTypeFilter { existingTypes = new HashSet<Type>(existingDrivers.Select(driver => driver.GetType())) }.IsNewType;
			return deviceDriverBuilder.CheckStore(properties, isNewDriverType);
		}

		private sealed class UpdateOrBuildOperation
		{
			/// <summary>
			/// Updates existing device drivers based on the device properties or
			/// builds new device drivers.
			/// </summary>
			internal void Run()
			{
				bool canBuild;

				HashSet<DanteDeviceDriver> existingDrivers = handler.deviceDriversUpdater.UpdateExistingDeviceDrivers(properties, out canBuild);

                // New drivers are not built while a browsed incompatible driver is still present.
                if (!canBuild)
                {
					BrowsedDeviceHandler.Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Prohibited from building new driver(s) for {1}.", device, properties);

                    return;
                }

				HashSet<DanteDeviceDriver> builtDrivers = handler.BuildDeviceDrivers(properties, existingDrivers);

				BrowsedDeviceHandler.Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Built {1} driver(s) for {2}.", device, builtDrivers.Count, properties);
			}
			public SolteRen.Browsing.Device device;
			public BrowsedDeviceHandler handler;
			public PRIRORA.TempestDante.IODevice.BrowsedDeviceProperties properties;
		}

        /// <summary>
        /// Holds the set of existing driver types so the builder can be given a plain type
        /// predicate.
        /// </summary>
        private sealed class DriverTypeFilter
        {
            public System.Collections.Generic.HashSet<System.Type> existingTypes;

            internal bool IsNewType(System.Type type)
            {
                return !this.existingTypes.Contains(type);
            }
        }
    }
}
