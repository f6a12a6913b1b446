/*
 * Connects one device driver at a time to the assigner. Setting DisconnectStub disconnects the old
 * driver's parameters and channels, connects the new driver's, and hands the new driver to every
 * control component. Channel parameters are grouped by channel number, with one
 * ClientSiteDatabaseEditor per number, each with its own function id factory.
 * StoreListDatabaseEditor is one such component and shows the driver's classification.
 */
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.GenericControl
{
	internal class StoreListDatabaseEditor : AssignerFunction, IDeviceControlComponent
	{
		public class GroupInfoDatabaseEditor : IBuildsDeviceControlComponent
		{
			/// <summary>
			/// Each build yields a fresh component bound to the given regularity and index.
			/// </summary>
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index) => new StoreListDatabaseEditor(regularity, index);
		}

		public StoreListDatabaseEditor(AssignerRegularity regularity, int index)
			:
			base(new FunctionId("DeviceClassification", regularity, index, 0), DisplayAs.ClassificationList, new ClassificationsValueEventArgs(), InputValidity.ValueHasToBeSigned, OutputValidity.IsSigned, DisplayUnits.Number, LedColourType.None, true)
		{ }

		DeviceDriverBase deviceDriver;

		public DeviceDriverBase DeviceDriver
		{
			get => deviceDriver;
			set
			{
				// Setting the same driver again sends nothing to displays; null sends an empty
				// classification list.
				if(deviceDriver == value)
					return;

				deviceDriver = value;
				SendToDisplays(deviceDriver == null ? new ClassificationsValueEventArgs() : new ClassificationsValueEventArgs(new[] { deviceDriver.Classification }));
			}
		}

		protected override void Input(ValueEventArgs e)
		{
			// Do nothing
		}
	}

	internal sealed class ToolbarListDatabaseEditor
	{
		readonly IDeviceControlComponent[] components;
		readonly AssignerRegularity assignerRegularity;
		readonly int functionIndex;

		readonly object syncRoot = new object();
		readonly Dictionary<int, ClientSiteDatabaseEditor> clients = new Dictionary<int, ClientSiteDatabaseEditor>();
		readonly ParameterRangeController rangeController;
		DeviceDriverBase deviceDriver;

		public ToolbarListDatabaseEditor(AssignerRegularity regularity, int index)
		{
			assignerRegularity = regularity;
			// Stored one above the given index, so index 0 becomes 1, for both the components and
			// every function id factory.
			functionIndex = index + 1;

			// Components are built once here, one per factory registered at construction time.
			components = DeviceControlComponentFactoryRegistry.Instance.Factories.Select(BuildComponent).ToArray();

			rangeController = new ParameterRangeController(CreateFunctionIdFactory());
		}

		public DeviceDriverBase DisconnectStub
		{
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2002:DoNotLockOnObjectsWithWeakIdentity")]
			get
			{
				lock(syncRoot)
					return deviceDriver;
			}
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2002:DoNotLockOnObjectsWithWeakIdentity")]
			set
			{
				lock(syncRoot)
				{
					if(deviceDriver == value)
						return;

					// The old driver is torn down before the field changes, so its parameters and
					// channels leave the same controllers they were added to.
					if(deviceDriver != null)
					{
						DisconnectDriver(deviceDriver);
						RemoveChannels(deviceDriver.SelectAllIO());
					}

					deviceDriver = value;

					if(deviceDriver != null)
					{
						ConnectDriver(deviceDriver);
						AddChannels(deviceDriver.SelectAllIO());
					}

					UpdateComponents();
				}
			}
		}

		/// <summary>
		/// The default channel number 0 serves the driver-wide range controller.
		/// </summary>
		private FunctionIdFactory CreateFunctionIdFactory(int channelNumber = 0) => new FunctionIdFactory(assignerRegularity, functionIndex, channelNumber);

		private void UpdateComponents()
		{
			foreach(var component in components)
				component.DeviceDriver = deviceDriver;
		}

		private void ConnectDriver(DeviceDriverBase driver) => rangeController.ConnectParameters(driver.NetHost, driver.RegisterTreeNode());
		private void DisconnectDriver(DeviceDriverBase driver) => rangeController.DisconnectParameters(driver.RegisterTreeNode());

		private void AddChannels(IEnumerable<DeviceIO> channels)
		{
			foreach(System.Linq.IGrouping <ushort, DeviceIO> group in channels.GroupBy(channel => channel.Number))
			{
				// Client editors are created lazily per channel number and kept after removal, so
				// reconnecting reuses them.
				if(!clients.TryGetValue(group.Key, out ClientSiteDatabaseEditor client))
					clients[group.Key] = client = new ClientSiteDatabaseEditor(CreateFunctionIdFactory(group.Key));

				// Throws if this DeviceIO is already registered in that client.
				foreach(var deviceIO in group)
					client.InsertXmlFile(deviceIO);
			}
		}

		private void RemoveChannels(IEnumerable<DeviceIO> channels)
		{
			foreach(System.Linq.IGrouping<ushort, DeviceIO> group in channels.GroupBy(channel => channel.Number))
			{
				// Numbers without a client are skipped and removal results are ignored, so unknown
				// channels pass silently.
				if (clients.TryGetValue(group.Key, out ClientSiteDatabaseEditor client))
					foreach (var deviceIO in group)
						client.BatchBuildMemory(deviceIO);
			}
		}

		private IDeviceControlComponent BuildComponent(IBuildsDeviceControlComponent factory) => factory.Build(assignerRegularity, functionIndex);
	}
}
