/*
 * Binds a device driver to a host domain in a device environment, tracks its online state,
 * channels and I/O collections, and reports every change to owners as a SettingsChanged event
 * carrying a DeviceSettings with only the changed fields filled. The constructor sets the factory,
 * whose NetStatusChanged drives IsOnline. IntegrateIntoEnvironment builds or reuses a Host, then
 * sets Environment, which runs HandleEnvironmentChanged: stored channels become host parameters
 * and subclasses attach I/O through AttachIO. _nameMutex guards the host reference,
 * _environmentMutex guards the factory, and the channel and collection lists lock on themselves
 * and are handed out as copied arrays. Dispose deregisters and disposes the host and slots, then
 * clears environment, host and factory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice
{
	public abstract class DeviceDriverBase : DeviceDriverHostProxy, IDeviceDriver
	{
		#region Static fields

		public const string UnintegratedName = "UNINTEGRATED";

		public const string UnhostedText = "UNHOSTED";

		#endregion

		/// <summary>
		/// Starts with both directions, and the setter ignores equal values, so a driver that keeps
		/// this default never raises a SignalFlows settings event.
		/// </summary>
		private SignalFlows _signalFlows = SignalFlows.DatagramTxRx;

		/// <summary>
		/// Guards the _netHost reference and the swap of its NameChanged subscription.
		/// </summary>
		private readonly object _nameMutex = new object();

		/// <summary>
		/// Guards the _factory reference and the swap of its NetStatusChanged subscription.
		/// </summary>
		private readonly object _environmentMutex = new object();

		private readonly List<DeviceChannel> _channels = new List<DeviceChannel>();

		private readonly List<IODeviceCollection> _deviceIOCollections = new List<IODeviceCollection>();

		private Host _netHost;

		private DeviceFactory _factory;

		private bool _online;

		private bool _autoDetected;

		private DeviceEnvironment _environment;

		/// <summary>
		/// Goes through the private Factory setter so the driver subscribes to the factory's
		/// NetStatusChanged; IsOnline stays false until RefreshIsOnline runs.
		/// </summary>
		protected DeviceDriverBase(DeviceFactory factory)
		{
			Factory = factory;
		}

		public abstract SeverityTraceSource Trace { get; }

		public abstract DeviceSettings Settings { get; }

		public abstract CommunicationsProtocol CommunicationsProtocol { get; }

		public abstract string DeviceId { get; }

		protected void UpdateIsOnline()
		{
			this.RefreshIsOnline();
		}

		/// <summary>
		/// Read from the DeviceClassificationAttribute on the runtime type; null when the subclass
		/// has none, and then BuildHost creates the Host with a null classification.
		/// </summary>
		public virtual Classification Classification
		{
			get
			{
				DeviceClassificationAttribute attribute = AttributeHelper.GetAttribute<DeviceClassificationAttribute>(this, false);
				if (attribute == null)
				{
					return null;
				}

				return attribute.Classification;
			}
		}

		public virtual string DisabledIcon
		{
			get { return "0";}
		}

		/// <summary>
		/// Before a host exists the name is UNINTEGRATED, and assignments are logged as errors and
		/// dropped.
		/// </summary>
		public string Name
		{
			get
			{
				Host host = NetHost;
				if (host == null)
					return UnintegratedName;
				else
				{
					return host.Name;
				}

			}
			set
			{
				bool defaultName;
				Host host = NetHost;
				if (host == null)
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "Device {0} has no host domain, so name can not be applied.", DeviceId);
					return;
				}

				// The token means "reset": the host gets DefaultName and HasCustomName becomes
				// false; any other value, even one equal to DefaultName, counts as custom.
				defaultName = (value == DeviceSettings.DefaultNameToken);
				HasCustomName = !defaultName;
				host.Name = defaultName ? DefaultName : value;
			}
		}

		public bool HasCustomName { get; private set; }

		/// <summary>
		/// Client-side device host.
		/// </summary>
		public Host NetHost
		{
			get
			{
				Host Host;
				lock (this._nameMutex)
				{
					Host = this._netHost;
				}
				return Host;
			}
			// Moves the NameChanged subscription from the old host to the new one under the lock,
			// then pushes the current IsOnline value onto the new host.
			private set
			{
				lock (this._nameMutex)
				{
					if (this._netHost != null)
						this._netHost.NameChanged -= this.HostNameChanged;
					this._netHost = value;
					if (this._netHost != null)
						this._netHost.NameChanged += this.HostNameChanged;
				}
				this.UpdateHostOnlineStatus();
			}
		}

		public SignalFlows SignalFlows
		{
			get
			{
				return this._signalFlows;
			}

			// Order matters: the field is stored first so HandleSignalFlowsChanged sees the new
			// flags. For example, going from DatagramTxRx to DatagramRx deregisters each
			// collection's OutputSlot, then raises HostHasRx true and HostHasTx false. Adding a
			// flow back does not re-register anything here.
			protected set
			{
				if (this._signalFlows == value)
				{
					return;
				}

				this._signalFlows = value;
				this.HandleSignalFlowsChanged();
				DeviceSettings properties = new DeviceSettings();
				properties.HostHasRx = this._signalFlows.HasFlag(SignalFlows.DatagramRx);
				properties.HostHasTx = this._signalFlows.HasFlag(SignalFlows.DatagramTx);
				this.PropertiesChangedIn(properties);
			}
		}

		public bool IsOnline
		{
			get
			{
				return this._online;
			}

			// Unchanged values raise nothing; otherwise the host's NetStatus is updated before
			// IsOnlineChanged and the SettingsChanged event are raised.
			protected set
			{
				if (this._online == value)
				{
					return;
				}

				this._online = value;
				this.UpdateHostOnlineStatus();
				this.OnIsOnlineChanged();
				DeviceSettings properties = new DeviceSettings();
				properties.IsOnline = this._online;
				this.PropertiesChangedIn(properties);
			}
		}

		/// <summary>
		/// Falls back to UNINTEGRATED without a factory; otherwise the factory composes the name
		/// from this driver.
		/// </summary>
		public virtual string DefaultName
		{
			get
			{
				DeviceFactory device = this.Factory;
				if (device == null)
				{
					return UnintegratedName;
				}

				return device.BuildDeviceName(this);
			}
		}

		public bool AutoDetected
		{
			get
			{
				return this._autoDetected;
			}

			protected internal set
			{
				if (this._autoDetected == value)
				{
					return;
				}

				this._autoDetected = value;
				DeviceSettings properties = new DeviceSettings();
				properties.WasAutodetected = value;
				this.PropertiesChangedIn(properties);
			}
		}

		public DeviceFactory Factory
		{
			get
			{
				DeviceFactory factory;
				lock (this._environmentMutex)
				{
					factory = this._factory;
				}

				return factory;
			}

			// Returns early inside the lock when the factory is unchanged. When it is cleared,
			// IsOnline is set to false after the lock is released, so handlers of the events
			// raised by IsOnline do not run under _environmentMutex.
			private set
			{
				bool isNull = false;
				lock (this._environmentMutex)
				{
					if (this._factory == value)
					{
						return;
					}

					if (this._factory != null)
					{
						this._factory.NetStatusChanged -= this.FactoryNetStatusChanged;
					}

					this._factory = value;
					if (this._factory != null)
					{
						this._factory.NetStatusChanged += this.FactoryNetStatusChanged;
					}
					else
					{
						isNull = true;
					}
				}

				if (isNull)
				{
					this.IsOnline = false;
				}
			}
		}

		/// <summary>
		/// True only when a factory is set and its NetStatus is Online; this is the value
		/// RefreshIsOnline copies into IsOnline.
		/// </summary>
		public bool IsHostOnline
		{
			get
			{
				DeviceFactory factory = this.Factory;
				return factory != null && factory.NetStatus == NetworkStatus.Online;
			}
		}

		public virtual ushort IndexOnHost
		{
			get { return 0; }
		}

		public bool IsIntegrated
		{
			get { return this.Environment != null; }
		}

		protected DeviceEnvironment Environment
		{
			get
			{
				return this._environment;
			}

			// Any change, including a reset to null, runs HandleEnvironmentChanged; for null the
			// handler only traces.
			private set
			{
				if (this._environment != value)
				{
					this._environment = value;
					this.HandleEnvironmentChanged();
				}
			}
		}

		/// <summary>
		/// Returns a snapshot copied under the lock, so callers can enumerate it while Store adds
		/// channels.
		/// </summary>
		public DeviceChannel[] Channels
		{
			get
			{
				DeviceChannel[] deviceChannelArray;
				lock (this._channels)
				{
					deviceChannelArray = this._channels.ToArray();
				}

				return deviceChannelArray;
			}
		}

		public IEnumerable<IODeviceCollection> DeviceIOCollections
		{
			get
			{
				IEnumerable<IODeviceCollection> obj;
				lock (this._deviceIOCollections)
				{
					obj = this._deviceIOCollections.ToArray();
				}

				return obj;
			}
		}

		/// <summary>
		/// Called when the factory's NetStatusChanged fires and through UpdateIsOnline; subclasses
		/// can override how online state is derived.
		/// </summary>
		protected virtual void RefreshIsOnline()
		{
			this.IsOnline = this.IsHostOnline;
		}

		/// <summary>
		/// NetHost must be set before Environment: setting Environment runs
		/// HandleEnvironmentChanged, which reads NetHost and logs an error and stops when it is
		/// null. Exceptions from BuildHost propagate and leave the driver unintegrated; otherwise
		/// the result is always true.
		/// </summary>
		public virtual bool IntegrateIntoEnvironment(DeviceEnvironment environment)
		{
			if (this.IsIntegrated)
			{
				throw new InvalidOperationException("Device is already integrated into an environment");
			}

			this.NetHost = BuildHost(environment);
			this.Environment = environment;
			SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Integrated \"{0}\".", this);
			return true;
		}

		/// <summary>
		/// A non-empty DeviceId already mapped to a host reuses that host's domain, cast with as,
		/// so a domain that is not a Host yields null. An empty DeviceId or an unmapped one creates
		/// and registers a new Host named DefaultName.
		/// </summary>
		private Host BuildHost(DeviceEnvironment environment)
		{
			Host value;
			string deviceId = this.DeviceId;
			DeviceID deviceID = new DeviceID(deviceId);
			NetManager environmentComponent = environment.Services.LoadControl<NetManager>();
			DomainsManager ioManager = environmentComponent.Domains;
			HostID hostId;
			if (!string.IsNullOrEmpty(deviceId))
			{
				hostId = environmentComponent.Hosts.GetHostId(deviceID);
				if (hostId != HostID.Default)
				{
					return ioManager.GetDomain(new Address(hostId)) as Host;
				}
			}

			value = new Host(DefaultName, deviceID, this.Classification);
			// Register's result is treated as a list of failures: any element means the new host
			// was not registered, and this throws.
			if (ioManager.Register(new Domain[] { value }).Any())
			{
				throw new ApplicationException(string.Format("Failed to register device driver's I/O Net Host \"{0}\"", value));
			}

			return value;
		}

		/// <summary>
		/// False when not integrated; otherwise passes on whatever the hosts table reports for
		/// re-binding the current NetHost to the current DeviceId.
		/// </summary>
		protected bool RestoreHostDeviceId()
		{
			DeviceEnvironment environment = this.Environment;
			if (environment == null)
			{
				return false;
			}

			return environment.Services.LoadControl<NetManager>().Hosts.UpdateDeviceId(this.NetHost, new DeviceID(this.DeviceId));
		}

		/// <summary>
		/// The Start and Stop trace events always pair up, because Stop is written in finally, even
		/// on the early return.
		/// </summary>
		protected virtual void HandleEnvironmentChanged()
		{
			Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);
			try
			{
				DeviceEnvironment networkEnvironment = this.Environment;
				Host host;
				if (networkEnvironment != null)
				{
					Trace.TraceEvent(TraceEventType.Verbose, 0, "HandleEnvironmentChanged \"{0}\" building I/O", this);
					host = this.NetHost;
					if (host == null)
					{
						Trace.TraceEvent(TraceEventType.Error, 0, "HandleEnvironmentChanged \"{0}\" environment is non-null, but device has no host domain", this);
						return;
					}

					// Parameters are attached before I/O is built, and DeviceChanged is raised
					// only after both.
					this.SetHostParameters(host);
					this.BuildAndRegisterIO(host);
					this.OnDeviceChanged();
				}

			}
			finally
			{
				Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
			}
		}

		/// <summary>
		/// The subclass hook runs first. Each stored channel then builds its NetParameter, null
		/// parameters are dropped, and the rest go to the host in one call. The lock makes a
		/// concurrent Store wait, but channels stored after this point get no parameters from this
		/// class.
		/// </summary>
		private void SetHostParameters(Host host)
		{
			this.AttachDeviceParameters(host);
			lock (this._channels)
			{
				foreach (DeviceChannel channel in this._channels)
				{
					channel.BuildNetParameter();
				}

				host.AssociateParameters(EnumerableFilters.NonNull<Parameter>(this._channels.Select(c => c.NetParameter)).ToArray());
			}
		}

		protected virtual void AttachDeviceParameters(Host netHost)
		{
		}

		protected void Store(DeviceChannel channel)
		{
			lock (this._channels)
			{
				this._channels.Add(channel);
			}
		}

		protected virtual void BuildAndRegisterIO(Host netHost)
		{
		}

		/// <summary>
		/// A collection that is already stored makes StoreIO throw ArgumentException. A failed
		/// environment registration only logs a warning and still returns true. With register
		/// false, the component events are still subscribed, but no domains are registered.
		/// </summary>
		protected bool AttachIO(IODeviceCollection deviceIOCollection, bool register = true)
		{
			if (!StoreIO(deviceIOCollection))
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "AttachIO \"{0}\" failed to store {1}", this, deviceIOCollection);
				return false;
			}

			RegisterIOComponents(deviceIOCollection);
			if (register && !RegisterDeviceIOToEnvironment(deviceIOCollection))
			{
				Trace.TraceEvent(TraceEventType.Warning, 0, "AttachIO \"{0}\" failed to register {1} into environment", this, deviceIOCollection);
			}

			return true;
		}

		private bool StoreIO(IODeviceCollection deviceIOCollection)
		{
			lock (this._deviceIOCollections)
			{
				if (this._deviceIOCollections.Contains(deviceIOCollection))
				{
					throw new ArgumentException("Collection has already been stored.", "deviceIOCollection");
				}

				this._deviceIOCollections.Add(deviceIOCollection);
			}

			return true;
		}

		private void RegisterIOComponents(IODeviceCollection deviceIOCollection)
		{
			// Every input and output component's SettingsChanged is forwarded through
			// IOComponent_SettingsChanged with this driver's index.
			foreach (IOComponent component in Helper.Combine<IOComponent>(deviceIOCollection.InputSlots, deviceIOCollection.OutputSlots))
			{
				component.SettingsChanged += this.IOComponent_SettingsChanged;
			}
		}

		/// <summary>
		/// The collection's host domain is always registered; slot domains depend on the current
		/// flags. With only DatagramRx, for example, the host, InputSlot and the input components'
		/// owned domains are registered, and no output domains are. Register's results are not
		/// checked; false means only that the driver is not integrated or there is no domains
		/// manager.
		/// </summary>
		private bool RegisterDeviceIOToEnvironment(IODeviceCollection deviceIOCollection)
		{
			DeviceEnvironment networkEnvironment = this.Environment;
			if (networkEnvironment == null)
			{
				return false;
			}

			DomainsManager ioManager = networkEnvironment.Services.LoadControl<NetManager>().Domains;
			if (ioManager == null)
			{
				return false;
			}

			ioManager.Register(new Domain[] { deviceIOCollection.NetHost });
			SignalFlows driverSignalFlows = this.SignalFlows;
			if (driverSignalFlows.HasFlag(SignalFlows.DatagramRx))
			{
				ioManager.Register(new Domain[] { deviceIOCollection.InputSlot });
				ioManager.Register(deviceIOCollection.InputSlots.SelectMany(component => component.OwnedDomains).ToArray());
			}

			if (driverSignalFlows.HasFlag(SignalFlows.DatagramTx))
			{
				ioManager.Register(new Domain[] { deviceIOCollection.OutputSlot });
				ioManager.Register(deviceIOCollection.OutputSlots.SelectMany(component => component.OwnedDomains).ToArray());
			}

			return true;
		}

		/// <summary>
		/// Only deregisters the slots of directions that are now missing; before integration it
		/// does nothing.
		/// </summary>
		protected virtual void HandleSignalFlowsChanged()
		{
			DeviceEnvironment networkEnvironment = this.Environment;
			if (networkEnvironment != null)
			{
				NetManager netManager = networkEnvironment.Services.LoadControl<NetManager>();
				SignalFlows hostSignalFlows = this.SignalFlows;
				if (!hostSignalFlows.HasFlag(SignalFlows.DatagramTx))
				{
					foreach (IODeviceCollection driverIOCollection in this.DeviceIOCollections)
					{
						netManager.Domains.Deregister(new Address[] { driverIOCollection.OutputSlot.Address });
					}
				}

				if (!hostSignalFlows.HasFlag(SignalFlows.DatagramRx))
				{
					foreach (IODeviceCollection driverIOCollection in this.DeviceIOCollections)
					{
						netManager.Domains.Deregister(new Address[] { driverIOCollection.InputSlot.Address });
					}
				}

			}
		}

		/// <summary>
		/// Copies IsOnline onto the host's NetStatus; without a host nothing happens.
		/// </summary>
		private void UpdateHostOnlineStatus()
		{
			Host netHost = this.NetHost;
			if (netHost != null)
			{
				NetworkStatus status = this.IsOnline ? NetworkStatus.Online : NetworkStatus.NotOnline;
				((NetEntity)netHost).NetStatus = status;
				Trace.TraceEvent(TraceEventType.Information, 0, "\"{0}\" updated to {1}", this, status);
			}
		}

		/// <summary>
		/// Notifies owner that device settings have changed.
		/// </summary>
		public event EventHandler<DeviceSettingsChangedEventArgs> SettingsChanged;

		protected virtual void OnSettingsChanged(DeviceSettingsChangedEventArgs args)
		{
			EventHandler<DeviceSettingsChangedEventArgs> settingsChanged = this.SettingsChanged;
			if (settingsChanged != null)
			{
				settingsChanged.Invoke((object)this, args);
			}
		}

		/// <summary>
		/// Wraps a partially filled DeviceSettings, where only changed fields are set, with this
		/// driver's IndexOnHost so owners can tell which device on the factory changed.
		/// </summary>
		protected void PropertiesChangedIn(DeviceSettings properties)
		{
			DeviceSettingsChangedEventArgs args = new DeviceSettingsChangedEventArgs();
			args.DeviceIndex = this.IndexOnHost;
			args.Settings = properties;
			this.OnSettingsChanged(args);
		}

		/// <summary>
		/// Notifies owner that device name has changed.
		/// </summary>
		public event EventHandler NameChanged;

		protected virtual void OnNameChanged()
		{
			EventHandler nameChanged = this.NameChanged;
			if (nameChanged != null)
			{
				nameChanged.Invoke((object)this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Indicates whether or not host is online.
		/// </summary>
		public event EventHandler IsOnlineChanged;

		private void OnIsOnlineChanged()
		{
			EventHandler isOnlineChanged = this.IsOnlineChanged;
			if (isOnlineChanged != null)
			{
				isOnlineChanged.Invoke((object)this, EventArgs.Empty);
			}
		}

		private void FactoryNetStatusChanged(object sender, EventArgs e)
		{
			this.RefreshIsOnline();
		}

		/// <summary>
		/// Raised on host renames, including those made through the Name setter; the event carries
		/// the host's current name.
		/// </summary>
		private void HostNameChanged(object sender, NameChangedEventArgs e)
		{
			this.OnNameChanged();
			DeviceSettings properties = new DeviceSettings();
			properties.Name = this.Name;
			this.PropertiesChangedIn(properties);
		}

		/// <summary>
		/// Executes refresh of driver properties related to persistence.
		/// </summary>
		/// <param name="properties">properties.</param>
		public virtual DeviceSettings PopulateSettings(DeviceSettings properties)
		{
			// Fills the caller's object in place and returns that same instance.
			properties.Id = this.DeviceId;
			properties.Classification = this.Classification;
			properties.Name = this.Name;
			properties.WasAutodetected = this.AutoDetected;
			properties.Index = this.IndexOnHost;
			properties.IsOnline = this.IsOnline;
			properties.HostHasRx = this.SignalFlows.HasFlag(SignalFlows.DatagramRx);
			properties.HostHasTx = this.SignalFlows.HasFlag(SignalFlows.DatagramTx);
			return properties;
		}

		/// <summary>
		/// Executes update of device on settings change.
		/// </summary>
		/// <param name="order">order.</param>
		/// <param name="properties">properties.</param>
		/// <returns><c>true</c> if update has been successful.</returns>
		public virtual bool UpdateSettings(int order, object properties)
		{
			// The order argument is not used. Anything that is not a DeviceSettings returns false;
			// a null Name leaves the name alone. A Name passed to the setter without a host is
			// dropped with an error log, yet this method still returns true.
			DeviceSettings deviceProperties = properties as DeviceSettings;
			if (deviceProperties == null)
			{
				return false;
			}
			else
			{
				string name = deviceProperties.Name;
				if (name != null)
				{
					this.Name = name;
				}
			}

			return true;
		}

		/// <summary>
		/// Base implementation provides no versions.
		/// </summary>
		/// <param name="versions">versions.</param>
		/// <returns><c>false</c>.</returns>
		public virtual bool TryGetVersions(out VersionData[] versions)
		{
			versions = null;
			return false;
		}

		/// <summary>
		/// Notifies owner that version data is available.
		/// </summary>
		public event EventHandler<VersionListValueEventArgs> VersionsAvailable;

		protected void RaiseVersionsAvailable()
		{
			VersionListValueEventArgs args;
			// The base TryGetVersions always fails, so unless a subclass overrides it the event
			// carries argument data built without versions.
			if (this.TryGetVersions(out var versions))
				args = new VersionListValueEventArgs(versions);
			else
				args = new VersionListValueEventArgs();

			EventHandler<VersionListValueEventArgs> versionsAvailable = this.VersionsAvailable;
			if (versionsAvailable != null)
				versionsAvailable.Invoke((object)this, args);
		}

		/// <summary>
		/// Notifies owner that device itself was changed.
		/// </summary>
		public event EventHandler<DeviceEventArgs> DeviceChanged;

		private void OnDeviceChanged()
		{
			EventHandler<DeviceEventArgs> deviceChanged = this.DeviceChanged;
			if (deviceChanged != null)
			{
				deviceChanged.Invoke((object)this, new DeviceEventArgs(this));
			}
		}

		public override string ToString()
		{
			// For example, classification C, name "Pump", id "A1" and factory F at index 0,
			// online, gives C ["Pump"][ID:A1][F.1][online]; the index is shown 1-based. Without a
			// factory the result is C ["Pump"][ID:A1][UNHOSTED].
			string str1 = $"{this.Classification} [\"{this.Name}\"][ID:{this.DeviceId}]";
			DeviceFactory factory1 = this.Factory;
			if (factory1 == null)
			{
				return $"{str1}[{UnhostedText}]";
			}

			string str2 = $"[{factory1}.{(this.IndexOnHost + 1)}]";
			return $"{str1}{str2}[{(this.IsOnline ? "online" : "not online")}]";
		}

		public virtual string DumpToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(this.ToString());
			// Lists each collection, then its input components and their channels, then its output
			// components and their channels, one line per ToString.
			foreach (IODeviceCollection driverIOCollection in this.DeviceIOCollections)
			{
				stringBuilder.AppendLine(driverIOCollection.ToString());
				foreach (IOComponent environmentComponent in driverIOCollection.InputSlots)
				{
					stringBuilder.AppendLine(environmentComponent.ToString());
					foreach (DeviceChannel channel in environmentComponent.Channels)
					{
						stringBuilder.AppendLine(channel.ToString());
					}
				}

				foreach (IOComponent environmentComponent in driverIOCollection.OutputSlots)
				{
					stringBuilder.AppendLine(environmentComponent.ToString());
					foreach (DeviceChannel channel in environmentComponent.Channels)
					{
						stringBuilder.AppendLine(channel.ToString());
					}
				}
			}

			return stringBuilder.ToString();
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// NameChanged handlers are cleared first, but the other events are not. Clearing
				// the factory at the end sets IsOnline to false and can still raise
				// IsOnlineChanged and SettingsChanged.
				if (disposing)
				{
					this.NameChanged = null;
					Host host = this.NetHost;
					if (host != null)
					{
						DeviceEnvironment environment = this.Environment;
						if (environment != null)
						{
							NetManager service = environment.Services.LoadControl<NetManager>();
							if (service != null)
							{
								DomainsManager ioManager = service.Domains;
								// The host's address is deregistered before the host itself is
								// disposed.
								ioManager.Deregister(new Address[] { host.Address });
							}
						}

						((NetEntity)host).Dispose();
					}

					lock (this._deviceIOCollections)
					{
						// Disposes every input and output slot component of all stored collections
						// while holding the collection lock.
						DisposableHelper.DisposeAll(this._deviceIOCollections.SelectMany(collection => collection.InputSlots));
						DisposableHelper.DisposeAll(this._deviceIOCollections.SelectMany(collection => collection.OutputSlots));
					}

					// Environment is cleared first, so HandleEnvironmentChanged only traces.
					// Clearing NetHost removes the name subscription, and clearing Factory removes
					// the status subscription.
					this.Environment = null;
					this.NetHost = null;
					this.Factory = null;
				}
			}
			finally
			{
				// Runs in finally, so base cleanup happens even if deregistration or slot disposal
				// throws.
				base.Dispose(disposing);
			}
		}

		private void IOComponent_SettingsChanged(object sender, DeviceSettingsChangedEventArgs args)
		{
			// Overwrites the component's DeviceIndex with this driver's index and re-raises the
			// same args object as this driver's SettingsChanged.
			args.DeviceIndex = this.IndexOnHost;
			this.OnSettingsChanged(args);
		}
	}
}
