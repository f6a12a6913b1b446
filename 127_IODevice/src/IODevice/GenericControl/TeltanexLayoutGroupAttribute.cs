/*
 * Manages one numbered device slot. On construction it builds every registered control component.
 * When a driver is assigned, it moves the range-control connections from the old driver's
 * parameters, and from the parameters of every channel, to the new driver's, and then gives the
 * new driver to each component. Channels are grouped by their number. Each number gets a
 * ProcessContextGroupAttribute with its own function-id factory. Each driver change runs under one
 * lock in this order: disconnect the old driver, remove its channels, connect the new driver, add
 * its channels, update the components.
 */
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.GenericControl {
	internal sealed class TeltanexLayoutGroupAttribute {
		private readonly object syncRoot = new object();
		private readonly AssignerRegularity regularity;
		private readonly Dictionary<int, ProcessContextGroupAttribute> channelGroups = new Dictionary<int, ProcessContextGroupAttribute>();
		private readonly IDeviceControlComponent[] components;
		private readonly int number;

		private readonly ParameterRangeController rangeController;
		private DeviceDriverBase deviceDriver;

		public TeltanexLayoutGroupAttribute(AssignerRegularity regularity, int index) {
			this.regularity = regularity;
			// The slot number is one-based: index 0 gives number 1. The same number is used for
			// function ids and for building components.
			number = index + 1;
			components = DeviceControlComponentFactoryRegistry.Instance.Factories.Select(BuildComponent).ToArray();
			// Parameters that belong to the driver itself use channel number 0 in their function
			// ids.
			rangeController = new ParameterRangeController(CreateFunctionIdFactory(0));
		}

		public DeviceDriverBase AllocateXmlFile {
			get {
				lock (syncRoot) { return deviceDriver; }
			}
			set {
				lock (syncRoot) {
					if (ReferenceEquals(deviceDriver, value)) { return; }
					// The old driver is disconnected before the field is overwritten, because the
					// old reference is needed to find its parameters.
					if (!ReferenceEquals(deviceDriver, null)) {
						DisconnectDriver(deviceDriver);
						RemoveChannels(deviceDriver.SelectAllIO());
					}
					deviceDriver = value;
					if (!ReferenceEquals(deviceDriver, null)) {
						ConnectDriver(deviceDriver);
						AddChannels(deviceDriver.SelectAllIO());
					}
					UpdateComponents();
				}
			}
		}

		private FunctionIdFactory CreateFunctionIdFactory(int channelNumber = 0) {
			return new FunctionIdFactory(regularity, number, channelNumber);
		}

		private void UpdateComponents() {
			foreach (var component in components) { component.DeviceDriver = deviceDriver; }
		}

		private void ConnectDriver(DeviceDriverBase driver) {
			rangeController.ConnectParameters(driver.NetHost, driver.CloseActivator());
		}

		private void DisconnectDriver(DeviceDriverBase driver) {
			rangeController.DisconnectParameters(driver.CloseActivator());
		}

		private void AddChannels(IEnumerable<DeviceIO> channels) {
			foreach (var g in channels.GroupBy(d => d.Number)) {
				// Groups are created only when first needed and are kept after their channels are
				// removed, so a later driver with the same channel number reuses the group.
				if (!channelGroups.TryGetValue(g.Key, out var group)) { channelGroups[g.Key] = group = new ProcessContextGroupAttribute(CreateFunctionIdFactory(g.Key)); }
				foreach (var channel in g) { group.PublishGroup(channel); }
			}
		}

		private void RemoveChannels(IEnumerable<DeviceIO> channels) {
			foreach (var g in channels.GroupBy(d => d.Number)) {
				// Channel numbers that have no group are skipped.
				if (!channelGroups.TryGetValue(g.Key, out var group)) { continue; }
				foreach (var channel in g) { group.AddSelection(channel); }
			}
		}

		private IDeviceControlComponent BuildComponent(IBuildsDeviceControlComponent factory) {
			return factory.Build(regularity, number);
		}
	}

}
