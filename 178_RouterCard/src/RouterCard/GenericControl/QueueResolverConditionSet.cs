namespace RouterCard.GenericControl
{
	using System;
	using System.ComponentModel.Composition;

	using PRIRORA.BulkIO;
	using PRIRORA.BulkIO.GenericControl;
	using PRIRORA.IODevice;
	using PRIRORA.IODevice.GenericControl;
	using PRIRORA.SolraLor.GenericControl;
	using PRIRORA.SolraLor.Permissions;
	using PRIRORA.SolraLor.Parameters;
	using PRIRORA.RouterCard;

	/// <summary>
	/// Connects the clear attention LEDs control of one rack device to the attention clear
	/// parameter of that device's router card.
	/// </summary>
	internal sealed class QueueResolverConditionSet
	{
		#region Fields (4) 

		private readonly ParameterController<bool> clearAttentionLeds;
		private readonly DeviceCollection devices;
		private readonly int deviceIndex;
		private bool hostIsMasterOfManagedDevice;

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Constructs a new instance for the device at the given index.
		/// </summary>
		/// <param name="port">The MADI port driver</param>
		/// <param name="devices">The collection of devices hosted on this port.</param>
		/// <param name="deviceIndex">The index of the managed device.</param>
		public QueueResolverConditionSet(MadiPortDriver port, DeviceCollection devices, int deviceIndex)
		{
			PRIRORA.NetworkTypes.AssignerRegularity regularity;
			int firstArgument, secondArgument;
			// The port supplies the assigner function arguments shared by every control it
			// creates.
			port.GetAssignerFunctionArguments(out regularity, out firstArgument, out secondArgument);
			this.devices = devices;
			this.deviceIndex = deviceIndex;
			// The control name is one-based, so device index 0 gives "ClearRackAttentionLeds1".
			this.clearAttentionLeds = new ClearAttentionLedsParameterController("ClearRackAttentionLeds" +
				(deviceIndex + 1), regularity, firstArgument, secondArgument);
			// Both handlers re-run Resolve, so the attachment follows devices being added, removed
			// or reconfigured.
			this.devices.CollectionChanged += OnDevicesCollectionChanged;
			this.devices.SettingsChanged += OnDevicesSettingsChanged;

			// Resolve runs once here because no event may fire for the state already present.
			Resolve();
			// Registering with the global function lets a clear-all action also clear this rack's
			// LEDs.
			PRIRORA.BulkIO.GenericControl.Functions.GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(
				this.clearAttentionLeds.GenericFunction as PRIRORA.GenericFunctionLib.BoolGenericFunction);
		}

		#endregion Constructors 

		#region Properties (3) 

		public IControlsParameter<bool> OpenIcon
		{
			get
			{
				return clearAttentionLeds;
			}
		}

		private DeviceDriverBase ManagedDevice
		{
			get
			{
				// This may be null when no device currently sits at this index.
				return devices.GetDevice(deviceIndex);
			}
		}

		private bool HostIsMasterOfManagedDevice
		{
			get
			{
				return hostIsMasterOfManagedDevice;
			}

			set
			{
				this.hostIsMasterOfManagedDevice = value;
			}
		}

		#endregion Properties 

		#region Event Response and Signal Handling Functions (1) 

		private void OnDevicesCollectionChanged(object sender, EventArgs e)
		{
			Resolve();
		}

		#endregion Event Response and Signal Handling Functions 

		#region Other Event/Function Handling (1) 

		private void OnDevicesSettingsChanged(object sender, SettingsEventArgs e)
		{
			// Settings changes for other devices on the port do not affect this control.
			if (e.DeviceIndex != this.deviceIndex)
			{
				return;
			}

			// Only device settings carry HostHasTx, which decides the control level.
			if (e.Settings is PRIRORA.NetworkTypes.IODevice.DeviceSettings)
			{
				Resolve();
			}
		}

		#endregion Other Event/Function Handling 

		#region Methods (1) 

		// Private Methods (1) 

		/// <summary>
		/// Attaches the control to the managed device's router card attention clear parameter,
		/// or detaches it when there is no such router card.
		/// </summary>
		private void Resolve()
		{
			DeviceDriverBase device = ManagedDevice;
			if (device != null && device is IHostsRouterCard &&
				((IHostsRouterCard)device).RouterCard != null)
			{
				var routerCard = ((IHostsRouterCard)device).RouterCard;
				// A null HostHasTx counts as not being master, so the control is only monitored.
				HostIsMasterOfManagedDevice = device.Settings.HostHasTx != null &&
					device.Settings.HostHasTx.Value;
				// When the host is master the control can set the parameter, otherwise it only
				// monitors it.
				routerCard.AttentionClearAll.NetParameter.Attach(OpenIcon,
					HostIsMasterOfManagedDevice ? ControlLevel.Control : ControlLevel.Monitor);
			}
			else if (OpenIcon.Parameter != null)
			{
				OpenIcon.Parameter.Detach(OpenIcon);
			}
		}

		#endregion Methods 

		#region Nested Types (1) 

		[Export(typeof(IControlsIndexedDevice))]
		private class IndexedDeviceProcessor : IControlsIndexedDevice
		{
			#region Constructors (1) 

			public IndexedDeviceProcessor()
			{
			}

			#endregion Constructors 

			#region Methods (1) 

			// Public Methods (1) 

			void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver port, DeviceCollection devices, int deviceIndex)
			{
				// The instance is kept alive only by the event subscriptions and global
				// registration made in its constructor.
				new QueueResolverConditionSet(port, devices, deviceIndex);
			}

			#endregion Methods 
		}

		#endregion Nested Types 
	}
}
