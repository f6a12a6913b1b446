/*
 * Ties one device driver to the assigner functions of one slot. The constructor builds one
 * component from each registered factory and a range controller for the driver's own parameters.
 * Setting DeviceDriver under syncRoot undoes the old driver's parameter connections and channels
 * before it stores the new driver. It then connects the new driver's parameters and channels and
 * passes the driver to every component. Channels are grouped by channel number into DeviceIOLink
 * objects, which are kept in links.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
	internal sealed class DeviceControlTree
	{
		private readonly IDeviceControlComponent[] components;

		private readonly object syncRoot = new object();

		private readonly Dictionary<int, DeviceIOLink> links = new Dictionary<int, DeviceIOLink>();

		private readonly AssignerRegularity regularity;
		
		private readonly int number;

		private readonly ParameterRangeController rangeController;

		private DeviceDriverBase deviceDriver;

		public DeviceControlTree(AssignerRegularity regularity, int index)
		{
			this.regularity = regularity;
			// The number is one-based: index 0 gives slot number 1 for both the components and
			// every function id built here.
			number = index + 1;
			// The components are built once, from the factories registered when this tree is
			// created.
			components = PRIRORA.IODevice.GenericControl.DeviceControlComponentFactoryRegistry.Instance.Factories.Select(BuildComponent).ToArray();
			rangeController = new ParameterRangeController(CreateFunctionIdFactory());
		}

		/// <summary>
		/// Gets/sets the device driver.
		/// </summary>
		public DeviceDriverBase DeviceDriver
		{
			get
			{
				lock (syncRoot)
				{
					return deviceDriver;
				}
			}
			set
			{
				lock (syncRoot)
				{
					if (deviceDriver == value)
					{
						return;
					}
					// The old driver is still in the field here, so its parameters and channels
					// can be found and released before it is replaced.
					if (deviceDriver != null)
					{
						DisconnectDeviceParameters(deviceDriver);
						RemoveChannels(deviceDriver.SelectAllIO());
					}
					deviceDriver = value;
					if (deviceDriver != null)
					{
						ConnectDeviceParameters(deviceDriver);
						AddChannels(deviceDriver.SelectAllIO());
					}
					// This also runs when the new value is null, so every component clears its
					// displays.
					UpdateComponents();
				}
			}
		}

		private FunctionIdFactory CreateFunctionIdFactory(int subIndex = 0)
		{
			return new FunctionIdFactory(regularity, number, subIndex);
		}
		private void UpdateComponents()
		{
			foreach (IDeviceControlComponent component in components)
			{
				component.DeviceDriver = deviceDriver;
			}
		}
		private void ConnectDeviceParameters(DeviceDriverBase driver)
		{
			rangeController.ConnectParameters(driver.NetHost, driver.SelectNetParameters());
		}

		private void DisconnectDeviceParameters(DeviceDriverBase driver)
		{
			rangeController.DisconnectParameters(driver.SelectNetParameters());
		}

		private void AddChannels(IEnumerable<DeviceIO> channels)
		{
			// Channels with the same Number share one link, created when first needed with that
			// number as its sub-index; for example, channels numbered 3, 3 and 5 give two links.
			foreach (IGrouping<ushort, DeviceIO> tuple in channels.GroupBy(channel => channel.Number))
			{
				DeviceIOLink repository;
				if (!links.TryGetValue(tuple.Key, out repository))
				{
					ushort key = tuple.Key;
					links[key] = repository = new DeviceIOLink(CreateFunctionIdFactory(key));
				}

				foreach (DeviceIO child in tuple)
				{
					// DeviceIOLink.AddChannel throws ArgumentException if the same channel is
					// already in the link.
					repository.AddChannel(child);
				}
			}
		}

		private void RemoveChannels(IEnumerable<DeviceIO> channels)
		{
			foreach (IGrouping<ushort, DeviceIO> tuple in channels.GroupBy(channel => channel.Number))
			{
				DeviceIOLink repository;
				// Links are never removed from the dictionary, so a later driver with the same
				// channel number reuses the link.
				if (links.TryGetValue(tuple.Key, out repository))
				{
					foreach (DeviceIO child in tuple)
					{
						repository.RemoveChannel(child);
					}
				}
			}
		}

		private IDeviceControlComponent BuildComponent(IBuildsDeviceControlComponent factory)
		{
			return factory.Build(regularity, number);
		}
	}
}
