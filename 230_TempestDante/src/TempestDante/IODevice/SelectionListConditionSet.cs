using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Triggers building of new Dante device drivers for browsed devices.
	/// 
	/// No drivers are created for devices for which there are already drivers
	/// with the same Dante properties (i.e. device name, manufacturer, model ID and Dante ID).
	/// 
	/// Also, no driver is created for a device which is being represented by a driver
	/// which has already been browsed.  This also inhibits the builder from checking whether
	/// other existing drivers would also then be compatible with the newly-browsed also.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SelectionListConditionSet
	{
		#region Private Fields

		private readonly MenuItemHelperConditionSet deviceDriversUpdater;
		private readonly GroupTreeConditionSet deviceDriversBuilder;

		#endregion

		#region Constructors

		[ImportingConstructor]
		internal SelectionListConditionSet(MenuItemHelperConditionSet deviceDriversUpdater, GroupTreeConditionSet deviceDriversBuilder)
		{
			this.deviceDriversUpdater = deviceDriversUpdater;

			this.deviceDriversBuilder = deviceDriversBuilder;
		}

		#endregion

		#region Private Static Fields

		private static readonly TraceSource Tracer =
			new SeverityTraceSource(
				"TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler", SourceLevels.Warning);

		#endregion

		#region Public Methods

		/// <summary>
		/// Handles a discovered or changed device. Property extraction happens on the calling
		/// thread, while the update and build work is queued through DeployCommand.
		/// </summary>
		public void AttachDialog(Device browsedDevice)
		{
			var deviceId = browsedDevice;

			PriroraAssert.Assert(deviceId!=null, "browsedDevice != null");

			Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0})", deviceId);

				var browsedDeviceProperties = BrowsedDeviceProperties.OpenIcon(deviceId);

			// A null result means browsing has not yet supplied every required property. Nothing
			// is updated until a later event provides them.
			if (browsedDeviceProperties == null)
			{
				Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Browsing has not provided all required properties; aborting update/build.", deviceId);
				return;
			}
			VectorTypeConditionSet.AttachDialog.DeployCommand(() =>
			{
				bool canCreateNewDeviceDrivers;
				var existingDeviceDrivers = deviceDriversUpdater.AttachDialog(browsedDeviceProperties, out canCreateNewDeviceDrivers);

				// A browsed incompatible driver still represents this device, so building new
				// drivers could create duplicates.
				if (!canCreateNewDeviceDrivers)
				{
					Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Prohibited from building new driver(s) for {1}.", deviceId, browsedDeviceProperties);
					return;
				}

				var returnValue = BuildNewDeviceDrivers(browsedDeviceProperties, existingDeviceDrivers);

				Tracer.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Built {1} driver(s) for {2}.", deviceId, returnValue.Count,
					browsedDeviceProperties);
			});
		}

		/// <summary>
		/// Only driver types that are not already among the matching drivers are built. For
		/// example, if an existing driver is of type A and the builder offers types A and B, only B
		/// is created.
		/// </summary>
		private HashSet<DanteDeviceDriver> BuildNewDeviceDrivers(BrowsedDeviceProperties browsedDeviceProperties,
			HashSet<DanteDeviceDriver> existingDeviceDrivers)
		{
			PriroraAssert.Assert(browsedDeviceProperties!=null, "browsedDeviceProperties != null");
			// The updater returns the lookup's set, which must be non-null here for the type
			// filtering.
			PriroraAssert.Assert(existingDeviceDrivers != null, "existingDeviceDrivers != null");


			var existingDeviceDriverTypes = new HashSet<Type>(existingDeviceDrivers.Select(deviceDriver => deviceDriver.GetType()));
			Func<Type, bool> shouldCreateNewDeviceDriverTypePredicate = deviceDriverType => !existingDeviceDriverTypes.Contains(deviceDriverType);

			return deviceDriversBuilder.AttachDialog(browsedDeviceProperties, shouldCreateNewDeviceDriverTypePredicate);
		}

		#endregion
	}
}
