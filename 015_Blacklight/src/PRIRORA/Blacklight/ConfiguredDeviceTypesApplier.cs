using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.Blacklight
{
	/// <summary>
	/// Applies DeviceType property configured on PrimaryBlacklightPortDriver instance.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public sealed class ConfiguredDeviceTypesApplier
	{
		#region Private functions

		/// <summary>
		/// Initializes a new instance of the ConfiguredDeviceTypesApplier class.
		/// </summary>
		/// <param name="configuredDeviceTypesSpecifiers">Specifiers for DeviceType properties.</param>
		[ImportingConstructor]
		ConfiguredDeviceTypesApplier([ImportMany] IEnumerable<ISpecifiesConfiguredDeviceTypes> configuredDeviceTypesSpecifiers)
		{
			try {
				// A HashSet only drops a specifier instance that is injected twice; a port number
				// given by two specifiers is not rejected here but surfaces later as an
				// ArgumentException from ToDictionary in DeviceTypesByPortNumber.
				m_ConfiguredDeviceTypesSpecifiers = new HashSet<ISpecifiesConfiguredDeviceTypes>(configuredDeviceTypesSpecifiers);
				foreach (var specifier in m_ConfiguredDeviceTypesSpecifiers) {
					// Every specifier change reapplies device types to the last array passed to
					// ApplyConfiguredDeviceTypesToPorts; before that call the handler does
					// nothing.
					specifier.DeviceTypesByPortNumberChanged += SpecifierDeviceTypesByPortNumberChanged;
				}
			} catch (ArgumentException exc) {
				// Keeps the original exception as inner so the failing element stays visible.
				throw new ArgumentException("Multiple specifications provided for the same port.", "configuredDeviceTypesSpecifiers", exc);
			}
		}

		/// <summary>
		/// Gets a dictionary of device types by indexed by port number.
		/// </summary>
		Dictionary<uint, BlacklightDeviceType> DeviceTypesByPortNumber
		{
			get
			{
				// Rebuilt on every read, so it reflects each specifier's current mapping;
				// ToDictionary throws ArgumentException if two specifiers name the same port
				// number.
				return m_ConfiguredDeviceTypesSpecifiers
					.SelectMany(dev => dev.DeviceTypeByPortNumber)
					.ToDictionary(n => n.Key, n => n.Value);
			}
		}

		/// <summary>
		/// Gets or sets Blacklight Port drivers to be updated.
		/// </summary>
		PrimaryBlacklightPortDriver[] BlacklightPortsToUpdate
		{
			get;

			set;
		}

		/// <summary>
		/// Sets the configured DeviceType on each port to be updated. Ports without a
		/// configured DeviceType are set to None.
		/// </summary>
		void CreateConfiguredDeviceTypesFromProperties()
		{
			if (BlacklightPortsToUpdate == null) {
				return;
			}

			// Read once so both passes below use the same snapshot of the mapping.
			var deviceTypesByPortNumber = DeviceTypesByPortNumber;
			// Port numbers are one-based: the driver with IndexInRange 0 is port 1.
			Func<PrimaryBlacklightPortDriver, uint> portNumber = driver => (uint) (driver.IndexInRange + 1);

			// GroupJoin keeps configured port numbers with no matching driver, giving an empty
			// port group, so such entries are ignored.
			var configuredPorts = deviceTypesByPortNumber.GroupJoin(BlacklightPortsToUpdate,
				n => n.Key, portNumber, (n, ports) => new { deviceType = n.Value, ports });
			foreach (var configured in configuredPorts) {
				foreach (var port in configured.ports) {
					port.ConfiguredDeviceType = configured.deviceType;
				}
			}

			// Ports absent from the mapping are reset to None, so removing a configuration clears
			// a previously applied type.
			foreach (var port in BlacklightPortsToUpdate.Where(p => !deviceTypesByPortNumber.ContainsKey(portNumber(p)))) {
				port.ConfiguredDeviceType = BlacklightDeviceType.None;
			}
		}

		/// <summary>
		/// Reapplies the configured device types when a specifier changes them.
		/// </summary>
		void SpecifierDeviceTypesByPortNumberChanged(object sender, EventArgs e)
		{
			CreateConfiguredDeviceTypesFromProperties();
		}

		#endregion

		#region Public functions

		/// <summary>
		/// Applies the DeviceType properties on a given list of PrimaryBlacklightPortDrivers.
		/// </summary>
		/// <param name="portDrivers">List of PrimaryBlacklightPortDrivers to update the DeviceType property of.</param>
		public void ApplyConfiguredDeviceTypesToPorts(IEnumerable<PrimaryBlacklightPortDriver> portDrivers)
		{
			// Copied to an array so later change events reuse a fixed set of drivers rather than
			// re-enumerating the caller's sequence.
			BlacklightPortsToUpdate = portDrivers.ToArray();

			// Now lets set all the ports with their respective DeviceTypes.
			CreateConfiguredDeviceTypesFromProperties();
		}

		#endregion

		#region Member variables

		readonly HashSet<ISpecifiesConfiguredDeviceTypes> m_ConfiguredDeviceTypesSpecifiers;

		#endregion
	}
}
