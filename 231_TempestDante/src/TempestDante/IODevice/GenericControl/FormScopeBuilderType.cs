using System;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
	/// <summary>
	/// Base class for device functions that depend on the manufacturer versions
	/// status of the routing device of a Dante device.
	/// </summary>
	internal abstract class FormScopeBuilderType
		:	DeviceStatusAssignerFunction
	{
		#region Constructors

		/// <summary>
		///	Initialises a new instance of the <see cref="FormScopeBuilderType" /> class.
		/// </summary>
		/// <param name="functionId">
		/// The function identifier.
		/// </param>
		/// <param name="displayAs">
		/// The display settings.
		/// </param>
		/// <param name="valueEventArgs">
		/// The event args to use to construct this value.
		/// </param>
		protected FormScopeBuilderType(
			FunctionId functionId,
			DisplayAs displayAs,
			ValueEventArgs valueEventArgs = null
			)
			:	base(
					functionId,
					displayAs,
					valueEventArgs
					)
		{
		}

		#endregion Constructors

		#region Class Properties

		/// <summary>
		///	Gets a value indicating whether this value can generate output.
		/// </summary>
		protected override bool CanGenerateOutput
		{
			get
			{
				var c = base.CanGenerateOutput;
				if (!c)
				{
					return false;
				}

				// The delegate is cached in a static field so that each read of this property does
				// not allocate a new delegate. Concurrent first reads only assign the same method.
				if (statusAvailablePredicate == null)
				{
					statusAvailablePredicate = IsStatusAvailable;
				}

				// Yields false when there is no routing device or no status, because the helper
				// then returns default(bool). Otherwise the predicate is true, so output depends
				// only on a status being present.
				return HideServerAndClearCommand(statusAvailablePredicate);
			}
		}

		#endregion Class Properties

		#region Methods

		/// <summary>
		/// Method to call when the device value has changed.
		/// </summary>
		/// <param name="oldDeviceDriver">
		/// The old device value.
		/// </param>
		protected override void HandleDeviceChanged(
			DanteDeviceDriver oldDeviceDriver)
		{
			// Unsubscribe from routing device changed events on the old driver.
			UpdateRoutingDeviceHostSubscription(oldDeviceDriver);

			// Subscribe to manufacturer versions status changed events of the routing device.
			UpdateRoutingDeviceSubscription();

			// Call the base implementation.
			base.HandleDeviceChanged(oldDeviceDriver);
		}

		/// <summary>
		/// Moves the routing device changed subscription from the old driver to the current one.
		/// </summary>
		/// <param name="oldDeviceDriver">
		/// The old device driver.
		/// </param>
		private void UpdateRoutingDeviceHostSubscription(
			DanteDeviceDriver oldDeviceDriver)
		{
			if (oldDeviceDriver != null)
			{
				// Detach from the old host, or its routing device changes would keep reaching this
				// instance and keep it alive.
				oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -= HandleRoutingDeviceChanged;
			}

			if (DanteDeviceDriver != null)
			{
				DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged += HandleRoutingDeviceChanged;
			}
		}

		/// <summary>
		/// Moves the manufacturer versions status subscription to the current routing device.
		/// </summary>
		private void UpdateRoutingDeviceSubscription()
		{
			// Unsubscribe the old device manufacturer versions status.
			if (routingDevice != null)
			{
				// Detach before the reference is replaced. Once the field is overwritten, the old
				// device could no longer be unsubscribed.
				routingDevice.ManufacturerVersionsStatusChanged -= HandleManufacturerVersionsStatusChanged;
			}

			// Get the routing device.
			routingDevice =
				DanteDeviceDriver != null
				?	DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice
				:	null;

			// Subscribe the new device manufacturer versions status.
			if (routingDevice != null)
			{
				routingDevice.ManufacturerVersionsStatusChanged += HandleManufacturerVersionsStatusChanged;
			}
		}
		
		/// <summary>
		/// Call a method on the manufacturer versions status if it is available.
		/// </summary>
		/// <typeparam name="T">
		/// The return type.
		/// </typeparam>
		/// <param name="statusFunc">
		/// Method call to call on the manufacturer versions status.
		/// </param>
		/// <returns>
		/// The result of the method call, or the default value if no status is available.
		/// </returns>
		protected T HideServerAndClearCommand<T>(
			Func<DeviceManufacturerVersionsStatus, T> statusFunc)
		{
			if (routingDevice == null)
			{
				return default(T);
			}

			// The status is read once into a local so that the null check and the call see the
			// same instance.
			var status = routingDevice.ManufacturerVersionsStatus;
			if (status == null)
			{
				return default(T);
			}

			return statusFunc(status);
		}

		/// <summary>
		/// Handle change of the routing device.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// Event args.
		/// </param>
		private void HandleRoutingDeviceChanged(
			object sender,
			EventArgs e)
		{
			// The routing device can change while the driver stays the same, so the status
			// subscription is moved here as well.
			UpdateRoutingDeviceSubscription();

			// Output depends on the routing device, so it is re-evaluated when the device changes.
			Refresh();
		}

		/// <summary>
		/// Handle change of the device manufacturer versions status.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The <see cref="EventArgs" />.
		/// </param>
		private void HandleManufacturerVersionsStatusChanged(
			object sender,
			EventArgs e)
		{
			// Output depends on the status, so it is re-evaluated whenever the status changes.
			Refresh();
		}

		/// <summary>
		/// Determines whether a manufacturer versions status is available.
		/// </summary>
		/// <param name="status">
		/// The manufacturer versions status.
		/// </param>
		/// <returns>
		///	true if the status is available, false otherwise.
		/// </returns>
		private static bool IsStatusAvailable(
			DeviceManufacturerVersionsStatus status)
		{
			// When reached through HideServerAndClearCommand, the status is already non-null, so
			// this returns true.
			return (status != null);
		}

		#endregion Methods
		#region Class Fields
		/// <summary>
		///	The routing device whose manufacturer versions status is monitored.
		/// </summary>
		private RoutingDevice routingDevice = null;
		#endregion Class Fields
		#region Static Fields
		/// <summary>
		///	The cached delegate checking whether a manufacturer versions status is available.
		/// </summary>
		private static Func<DeviceManufacturerVersionsStatus, bool> statusAvailablePredicate;
		#endregion Static Fields
	}
}
