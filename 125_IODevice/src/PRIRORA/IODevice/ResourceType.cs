/*
 * An abstract base for a device driver that joins a networking environment and exposes its I/O
 * there. IntegrateIntoEnvironment registers a Host domain and then checks permissions. Only after
 * both succeed does it set LoadDisk, whose setter runs HandleEnvironmentChanged to register
 * parameters, build I/O through subclass hooks and raise the I/O-built event. Online state follows
 * the tree node's status: node changes call ListTextFile, which sets FormatWindow, which pushes
 * Active or Inactive to the host. Changes to flows, online state, autodetection, host name and
 * forwarded collection settings all leave through one settings event as partial DeviceSettings
 * tagged with the device index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice {
	public abstract class ResourceType : ActivatorQueue, FileSet {
		public const short handlerList = 0;

		public const short firstColor = 1;

		public const string logEnabled = "UNINTEGRATED";

		public const string lockHandle = "UNHOSTED";


		private Host host;


		private TreeNodeDictionary hostNode;


		private bool isOnline = false;


		private bool wasAutodetected = false;

		private SignalFlows signalFlows = SignalFlows.Receive | SignalFlows.Transmit;


		/// <summary>
		/// Guards only the host reference and the swap of its event subscriptions; UpdateNetStatus
		/// is called after this lock is released.
		/// </summary>
		private readonly object hostLock = new object();


		/// <summary>
		/// Guards hostNode and the subscription to its status event.
		/// </summary>
		private readonly object syncObjectInstance = new object();


		private VectorResolver environment = null;


		/// <summary>
		/// Both lists are locked on their own instance, and readers get array snapshots, so
		/// enumerating callers never see a list change under them.
		/// </summary>
		private readonly List<ServerEditor> parameterItems = new List<ServerEditor>();


		private readonly List<StreamResolver> deviceIOCollections = new List<StreamResolver>();

		private EventHandler<ImageType> settingsChanged;


		/// <summary>
		/// Lock-free subscription: Delegate.Combine is retried with CompareExchange until no other
		/// thread replaced the field in between, so concurrent subscribers are not lost. The two
		/// other events below use the same loop, with Delegate.Remove for removal.
		/// </summary>
		public event EventHandler<ImageType> fontPosition {
			add {
				EventHandler<ImageType> eventHandler = this.settingsChanged;
				EventHandler<ImageType> eventHandler2;
				do {
					eventHandler2 = eventHandler;
					EventHandler<ImageType> value2 = (EventHandler<ImageType>)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler<ImageType>>(ref this.settingsChanged, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}

			remove {
				EventHandler<ImageType> eventHandler = this.settingsChanged;
				EventHandler<ImageType> eventHandler2;
				do {
					eventHandler2 = eventHandler;
					EventHandler<ImageType> value2 = (EventHandler<ImageType>)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler<ImageType>>(ref this.settingsChanged, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		private EventHandler<VersionListValueEventArgs> versionListChanged;


		private EventHandler<DeviceEventArgs> deviceIOBuilt;


		private bool hasCustomName = false;

		public abstract SeverityTraceSource Trace {
			get;
		}


		public abstract DeviceSettings Settings {
			get;
		}


		public abstract CommunicationsProtocol CommunicationsProtocol {
			get;
		}


		/// <summary>
		/// Going through the CleanToolbox setter subscribes to the node's status event; passing
		/// null returns early because hostNode starts as null.
		/// </summary>
		protected ResourceType(TreeNodeDictionary node) {
			this.CleanToolbox = node;
		}


		protected void RebuildSolution() {
			this.ListTextFile();
		}

		public virtual Classification Rebuild {
			get {
				// Yields null when the lookup finds no DeviceClassificationAttribute.
				DeviceClassificationAttribute deviceClassificationAttribute = Utils.ActionEditorAspectToken.DeployCommand<DeviceClassificationAttribute>(this, false);
				if (deviceClassificationAttribute == null) {
					return null;
				}
				return deviceClassificationAttribute.Classification;
			}
		}


		public virtual string RegisterMenu {
			get {
				TreeNodeDictionary treeNodeDictionary = this.CleanToolbox;
				if (treeNodeDictionary != null) {
					// Both parts are shown one-based: node Id 2 with DisableConfig 0 gives "3 1".
					// With no node, ConnectTemplate supplies the id instead, "0" unless
					// overridden.
					return string.Format("{0} {1}", treeNodeDictionary.Id + 1, (int)(this.DisableConfig + 1));
				}
				return this.ConnectTemplate;
			}
		}


		public virtual string ConnectTemplate {
			get {
				return "0";
			}
		}


		public string FindStream {
			get {
				Host batchBuildSolution = this.BatchBuildSolution;
				// Without a host the name reads "UNINTEGRATED", and the setter below silently
				// ignores assignments.
				return (batchBuildSolution == null) ? "UNINTEGRATED" : batchBuildSolution.Name;
			}
			set {
				Host batchBuildSolution = this.BatchBuildSolution;
				if (batchBuildSolution == null) {
					return;
				}
				// Assigning the default-name token clears the custom flag and restores the
				// generated name from DisableDockingPane; any other value is kept as a custom
				// name.
				bool flag = value == DeviceSettings.DefaultNameToken;
				this.HasCustomName = !flag;
				batchBuildSolution.Name = (flag ? this.DisableDockingPane : value);
			}
		}


		public bool HasCustomName {
			get {
				return this.hasCustomName;
			}
			private set {
				this.hasCustomName = value;
			}
		}


		public Host BatchBuildSolution {
			get {
				bool flag = false;
				Host result;
				try {
					Monitor.Enter(this.hostLock, ref flag);
					result = this.host;
				}
				finally {
					if (flag) {
						Monitor.Exit(this.hostLock);
					}
				}
				return result;
			}
			// Moves the name and network-status subscriptions from the old host to the new one, so
			// handlers never fire for a detached host. UpdateNetStatus then runs outside the lock
			// to push the current online state onto the new host.
			private set {
				bool flag = false;
				try {
					Monitor.Enter(this.hostLock, ref flag);
					if (this.host != null) {
						this.host.NameChanged -= this.HandleHostNameChanged;
						this.host.NetworkStatusChanged -= this.HandleHostNetworkStatusChanged;
					}
					this.host = value;
					if (this.host != null) {
						this.host.NameChanged += this.HandleHostNameChanged;
						this.host.NetworkStatusChanged += this.HandleHostNetworkStatusChanged;
					}
				}
				finally {
					if (flag) {
						Monitor.Exit(this.hostLock);
					}
				}
				this.UpdateNetStatus();
			}
		}


		public SignalFlows ToggleDeployment {
			get {
				return this.signalFlows;
			}
			// Only a real change does work. HandleSignalFlowsChanged deregisters slots for
			// directions that are no longer allowed, then a settings change carrying only the Rx
			// and Tx flags is raised.
			protected set {
				if (this.signalFlows != value) {
					this.signalFlows = value;
					this.HandleSignalFlowsChanged();
					this.RebuildActivator(new DeviceSettings {
						HostHasRx = new bool?(this.signalFlows.HasFlag(SignalFlows.Receive)),
						HostHasTx = new bool?(this.signalFlows.HasFlag(SignalFlows.Transmit))
					});
				}
			}
		}


		public bool FormatWindow {
			get {
				return this.isOnline;
			}
			// On a change, the host's NetStatus is updated before the IsOnline-only settings
			// change is raised.
			protected set {
				if (this.isOnline != value) {
					this.isOnline = value;
					this.UpdateNetStatus();
					this.RebuildActivator(new DeviceSettings {
						IsOnline = new bool?(this.isOnline)
					});
				}
			}
		}


		public virtual string DisableDockingPane {
			get {
				TreeNodeDictionary treeNodeDictionary = this.CleanToolbox;
				return (treeNodeDictionary == null) ? "UNINTEGRATED" : treeNodeDictionary.BuildDeviceName(this);
			}
		}


		public bool CloseActivator {
			get {
				return this.wasAutodetected;
			}
			protected internal set {
				if (this.wasAutodetected != value) {
					this.wasAutodetected = value;
					this.RebuildActivator(new DeviceSettings {
						WasAutodetected = new bool?(value)
					});
				}
			}
		}


		public TreeNodeDictionary CleanToolbox {
			get {
				bool flag = false;
				TreeNodeDictionary result;
				try {
					Monitor.Enter(this.syncObjectInstance, ref flag);
					result = this.hostNode;
				}
				finally {
					if (flag) {
						Monitor.Exit(this.syncObjectInstance);
					}
				}
				return result;
			}
			// flag records that the node was cleared, so FormatWindow = false runs after
			// syncObjectInstance is released. That update touches the host and raises the settings
			// event, so it stays outside this lock.
			private set {
				bool flag = false;
				bool flag2 = false;
				try {
					Monitor.Enter(this.syncObjectInstance, ref flag2);
					// Assigning the same node returns early and avoids a duplicate subscription.
					if (this.hostNode == value) {
						return;
					}
					if (this.hostNode != null) {
						this.hostNode.cancelCount -= this.HandleNodeStatusChanged;
					}
					this.hostNode = value;
					if (this.hostNode != null) {
						this.hostNode.cancelCount += this.HandleNodeStatusChanged;
					}
					else {
						flag = true;
					}
				}
				finally {
					if (flag2) {
						Monitor.Exit(this.syncObjectInstance);
					}
				}
				if (flag) {
					this.FormatWindow = false;
				}
			}
		}


		public bool ReduceStub {
			get {
				TreeNodeDictionary treeNodeDictionary = this.CleanToolbox;
				// True only when a node exists and its status is Active.
				return treeNodeDictionary != null && treeNodeDictionary.ClearPlugin == NetworkStatus.Active;
			}
		}


		public virtual ushort DisableConfig {
			get {
				return 0;
			}
		}


		protected VectorResolver LoadDisk {
			get {
				return this.environment;
			}
			// Any different value, null included, runs HandleEnvironmentChanged; with null that
			// handler only writes its start and stop traces.
			private set {
				if (this.environment != value) {
					this.environment = value;
					this.HandleEnvironmentChanged();
				}
			}
		}

		public event EventHandler<VersionListValueEventArgs> parentWrapper {
			add {
				EventHandler<VersionListValueEventArgs> eventHandler = this.versionListChanged;
				EventHandler<VersionListValueEventArgs> eventHandler2;
				do {
					eventHandler2 = eventHandler;
					EventHandler<VersionListValueEventArgs> value2 = (EventHandler<VersionListValueEventArgs>)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler<VersionListValueEventArgs>>(ref this.versionListChanged, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}

			remove {
				EventHandler<VersionListValueEventArgs> eventHandler = this.versionListChanged;
				EventHandler<VersionListValueEventArgs> eventHandler2;
				do {
					eventHandler2 = eventHandler;
					EventHandler<VersionListValueEventArgs> value2 = (EventHandler<VersionListValueEventArgs>)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler<VersionListValueEventArgs>>(ref this.versionListChanged, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}


		public event EventHandler<DeviceEventArgs> previousUri {
			add {
				EventHandler<DeviceEventArgs> eventHandler = this.deviceIOBuilt;
				EventHandler<DeviceEventArgs> eventHandler2;
				do {
					eventHandler2 = eventHandler;
					EventHandler<DeviceEventArgs> value2 = (EventHandler<DeviceEventArgs>)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler<DeviceEventArgs>>(ref this.deviceIOBuilt, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}

			remove {
				EventHandler<DeviceEventArgs> eventHandler = this.deviceIOBuilt;
				EventHandler<DeviceEventArgs> eventHandler2;
				do {
					eventHandler2 = eventHandler;
					EventHandler<DeviceEventArgs> value2 = (EventHandler<DeviceEventArgs>)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler<DeviceEventArgs>>(ref this.deviceIOBuilt, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}


		public ServerEditor[] EditCondition {
			get {
				bool flag = false;
				ServerEditor[] result;
				try {
					Monitor.Enter(this.parameterItems, ref flag);
					result = this.parameterItems.ToArray();
				}
				finally {
					if (flag) {
						Monitor.Exit(this.parameterItems);
					}
				}
				return result;
			}
		}


		public IEnumerable<StreamResolver> HidePlugin {
			get {
				bool flag = false;
				IEnumerable<StreamResolver> result;
				try {
					Monitor.Enter(this.deviceIOCollections, ref flag);
					result = this.deviceIOCollections.ToArray();
				}
				finally {
					if (flag) {
						Monitor.Exit(this.deviceIOCollections);
					}
				}
				return result;
			}
		}


		/// <summary>
		/// Online state mirrors the node's status. It is called when that status changes and
		/// through RebuildSolution.
		/// </summary>
		protected virtual void ListTextFile() {
			this.FormatWindow = this.ReduceStub;
		}


		/// <summary>
		/// Order matters: the host is registered first, then permissions, and LoadDisk is set last
		/// so the I/O build it triggers finds a host. A second call throws until LoadDisk is
		/// cleared again, for example by Dispose.
		/// </summary>
		public virtual bool IntegrateIntoEnvironment(VectorResolver environment) {
			if (this.LoadDisk != null) {
				throw new InvalidOperationException("Device is already integrated into an environment");
			}
			IManagesDomains deviceMap = environment.Services.SortPlugin<IManagesDomains>();
			Host deviceIOHost = new Host(this.DisableDockingPane, new DeviceID(this.RegisterMenu), this.Rebuild);
			// A non-empty result from Register is treated as failure, and the new host is disposed
			// before throwing.
			if (deviceMap.Register(new Domain[] {
			deviceIOHost
		}).Any<Domain>()) {
				string message = string.Format("Failed to register device driver's I/O Net Host \"{0}\"", deviceIOHost);
				deviceIOHost.Dispose();
				throw new ApplicationException(message);
			}
			this.BatchBuildSolution = deviceIOHost;
			// Rollback for a failed permission check: it deregisters and disposes the host, then
			// clears the host and environment references.
			Action action = delegate {
		deviceMap.Deregister(new Address[] {
			deviceIOHost.Address
		});
		deviceIOHost.Dispose();
		this.BatchBuildSolution = null;
		this.LoadDisk = null;
	};
			SelectionInvoker selectionInvoker = new SelectionInvoker(this);
			if (!selectionInvoker.ToggleDevice(environment)) {
				action();
				throw new ApplicationException("Failed to register device driver's permission(s)");
			}
			this.LoadDisk = environment;
			return true;
		}


		/// <summary>
		/// Runs on every LoadDisk change. Start and Stop traces bracket the work even if a step
		/// throws. Parameters are registered before I/O is built, and the I/O-built event fires
		/// only after both.
		/// </summary>
		protected virtual void HandleEnvironmentChanged() {
			this.Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", new object[] {
		this
	});
			try {
				VectorResolver environment = this.LoadDisk;
				if (environment != null) {
					this.Trace.TraceEvent(TraceEventType.Verbose, 0, "HandleEnvironmentChanged \"{0}\" building I/O", new object[] {
				this
			});
					Host networkingHost = this.BatchBuildSolution;
					if (networkingHost == null) {
						this.Trace.TraceEvent(TraceEventType.Error, 0, "HandleEnvironmentChanged \"{0}\" environment is non-null, but device has no host domain", new object[] {
					this
				});
					}
					else {
						// A missing host is only traced as an error, so nothing is built in that
						// case.
						this.RegisterParameters(networkingHost);
						this.BuildAndRegisterIO(networkingHost);
						this.RaiseDeviceIOBuilt();
					}
				}
			}
			finally {
				this.Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", new object[] {
			this
		});
			}
		}


		/// <summary>
		/// EditDeployment first lets subclasses add items through SaveNetwork. Then, under the list
		/// lock, each item's ResolveView is called and the items' NetParameter values, passed
		/// through Utils.ClientAspectToken.AttachFile, are associated with the host.
		/// </summary>
		private void RegisterParameters(Host host) {
			this.EditDeployment(host);
			List<ServerEditor> obj = this.parameterItems;
			IEnumerable<Parameter> parameters;
			lock (obj) {
				foreach (ServerEditor kv in this.parameterItems) {
					kv.ResolveView();
				}
				parameters = Utils.ClientAspectToken.AttachFile<Parameter>(from x in this.parameterItems
				select x.NetParameter);
				host.AssociateParameters(parameters.ToArray<Parameter>());
			}
		}


		protected virtual void EditDeployment(Host host) {
		}


		protected void SaveNetwork(ServerEditor item) {
			bool flag = false;
			List<ServerEditor> list = this.parameterItems;
			try {
				Monitor.Enter(list, ref flag);
				this.parameterItems.Add(item);
			}
			finally {
				if (flag) {
					Monitor.Exit(list);
				}
			}
		}


		protected virtual void BuildAndRegisterIO(Host netHost) {
		}


		/// <summary>
		/// Stores the collection, hooks settings forwarding, then registers its domains. A failed
		/// registration is only a warning and still returns true, so the collection stays stored
		/// and forwarded. A duplicate collection makes StoreCollection throw ArgumentException
		/// rather than return false.
		/// </summary>
		protected bool OpenCondition(StreamResolver collection) {
			if (!this.StoreCollection(collection)) {
				this.Trace.TraceEvent(TraceEventType.Error, 0, "AttachIO \"{0}\" failed to store {1}", new object[] {
			this,
			collection
		});
				return false;
			}
			this.SubscribeToSettingsChanges(collection);
			if (!this.RegisterCollection(collection)) {
				this.Trace.TraceEvent(TraceEventType.Warning, 0, "AttachIO \"{0}\" failed to register {1} into environment", new object[] {
			this,
			collection
		});
			}
			return true;
		}


		private bool StoreCollection(StreamResolver collection) {
			List<StreamResolver> obj = this.deviceIOCollections;
			lock (obj) {
				if (this.deviceIOCollections.Contains(collection)) {
					throw new ArgumentException("Collection has already been stored.", "deviceIOCollection");
				}
				this.deviceIOCollections.Add(collection);
			}
			return true;
		}


		/// <summary>
		/// Covers the dictionaries of both sides, so a change in any of them is re-raised through
		/// ForwardSettingsChanged tagged with this device's index.
		/// </summary>
		private void SubscribeToSettingsChanges(StreamResolver collection) {
			foreach (VectorDictionary kqp in Utils.AssemblyContextAspectToken.DeployCommand<VectorDictionary>(
			new IEnumerable<VectorDictionary>[] {
				collection.ToggleDevice,
				collection.QuoteDeployment
			})) {
				kqp.fontPosition += this.ForwardSettingsChanged;
			}
		}


		/// <summary>
		/// Returns false when there is no environment or no IManagesDomains service. The toolbar
		/// domain is always registered. The input slot and input dictionaries' domains are
		/// registered only with Receive, the output ones only with Transmit.
		/// </summary>
		private bool RegisterCollection(StreamResolver collection) {
			VectorResolver environment = this.LoadDisk;
			if (environment == null) {
				return false;
			}
			IManagesDomains deviceMap = environment.Services.SortPlugin<IManagesDomains>();
			if (deviceMap == null) {
				return false;
			}
			deviceMap.Register(new Domain[] {
			collection.ExtractToolbar
		});
			SignalFlows flows = this.ToggleDeployment;
			if (flows.HasFlag(SignalFlows.Receive)) {
				deviceMap.Register(new Domain[] {
				collection.InputSlot
			});
				deviceMap.Register(collection.ToggleDevice.SelectMany<VectorDictionary, Domain>(x => x.DeleteControl).ToArray<Domain>());
			}
			if (flows.HasFlag(SignalFlows.Transmit)) {
				deviceMap.Register(new Domain[] {
				collection.OutputSlot
			});
				deviceMap.Register(collection.QuoteDeployment.SelectMany<VectorDictionary, Domain>(x => x.DeleteControl).ToArray<Domain>());
			}
			return true;
		}


		/// <summary>
		/// Handles only removal: with Transmit cleared, every stored collection's output slot is
		/// deregistered, and with Receive cleared, every input slot. Nothing is registered here
		/// when a flow is added back. SelectionInvoker.ShowDatabase runs with the environment
		/// first.
		/// </summary>
		protected virtual void HandleSignalFlowsChanged() {
			VectorResolver environment = this.LoadDisk;
			if (environment != null) {
				new SelectionInvoker(this).ShowDatabase(environment);
				IManagesNetwork networking = environment.Services.SortPlugin<IManagesNetwork>();
				SignalFlows flags = this.ToggleDeployment;
				if (!flags.HasFlag(SignalFlows.Transmit)) {
					foreach (StreamResolver deviceIO in this.HidePlugin) {
						networking.Domains.Deregister(new Address[] {
					deviceIO.OutputSlot.Address
				});
					}
				}
				if (!flags.HasFlag(SignalFlows.Receive)) {
					foreach (StreamResolver deviceIO2 in this.HidePlugin) {
						networking.Domains.Deregister(new Address[] {
					deviceIO2.InputSlot.Address
				});
					}
				}
			}
		}


		/// <summary>
		/// Does nothing without a host. Otherwise the host is set to Active when FormatWindow is
		/// true, Inactive when false, and the change is traced.
		/// </summary>
		private void UpdateNetStatus() {
			Host batchBuildSolution = this.BatchBuildSolution;
			if (batchBuildSolution != null) {
				NetworkStatus netStatus = this.FormatWindow ? NetworkStatus.Active : NetworkStatus.Inactive;
				batchBuildSolution.NetStatus = netStatus;
				this.Trace.TraceEvent(TraceEventType.Information, 0, "\"{0}\" updated to {1}", new object[] {
			this,
			netStatus
		});
			}
		}


		protected virtual void UncheckMenu(ImageType e) {
			// Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
			// between the check and the call.
			EventHandler<ImageType> eventHandler = this.settingsChanged;
			if (eventHandler != null) {
				eventHandler(this, e);
			}
		}


		/// <summary>
		/// Tags the partial settings with this device's index so listeners can tell devices apart.
		/// </summary>
		protected void RebuildActivator(DeviceSettings settings) {
			this.UncheckMenu(new ImageType {
				DeviceIndex = this.DisableConfig,
				Settings = settings
			});
		}


		protected virtual void DisconnectRegistry() {
		}


		private void HandleNodeStatusChanged(object sender, EventArgs e) {
			this.ListTextFile();
		}


		/// <summary>
		/// DisconnectRegistry lets subclasses react before the name-only change, carrying the
		/// current FindStream value, is raised.
		/// </summary>
		private void HandleHostNameChanged(object sender, NameChangedEventArgs e) {
			this.DisconnectRegistry();
			this.RebuildActivator(new DeviceSettings {
				Name = this.FindStream
			});
		}


		private void HandleHostNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e) {
			this.UpdateNetStatus();
		}


		/// <summary>
		/// Fills every device-level field of the given object and returns that same instance; Rx
		/// and Tx are read from the current flows.
		/// </summary>
		public virtual DeviceSettings OpenNetwork(DeviceSettings settings) {
			settings.Id = this.RegisterMenu;
			settings.Classification = this.Rebuild;
			settings.Name = this.FindStream;
			settings.WasAutodetected = new bool?(this.CloseActivator);
			settings.Index = new int?((int)this.DisableConfig);
			settings.IsOnline = new bool?(this.FormatWindow);
			settings.HostHasRx = new bool?(this.ToggleDeployment.HasFlag(SignalFlows.Receive));
			settings.HostHasTx = new bool?(this.ToggleDeployment.HasFlag(SignalFlows.Transmit));
			return settings;
		}


		/// <summary>
		/// Accepts only DeviceSettings, so any other value returns false. A null Name leaves the
		/// name untouched, and index is not used.
		/// </summary>
		public virtual bool IncreaseVector(int index, object value) {
			DeviceSettings deviceSettings = value as DeviceSettings;
			if (deviceSettings == null) {
				return false;
			}
			string text = deviceSettings.Name;
			if (text != null) {
				this.FindStream = text;
			}
			return true;
		}


		public virtual bool GenerateEmulator(out VersionData[] versions) {
			versions = null;
			return false;
		}


		protected void BuildNetwork() {
			VersionData[] value;
			// When GenerateEmulator returns false, listeners get an empty array rather than null.
			VersionListValueEventArgs versionListValueEventArgs = this.GenerateEmulator(out value) ? new VersionListValueEventArgs(value) : new VersionListValueEventArgs(new VersionData[0]);
			EventHandler<VersionListValueEventArgs> eventHandler = this.versionListChanged;
			if (eventHandler != null) {
				eventHandler(this, versionListValueEventArgs);
			}
		}


		private void RaiseDeviceIOBuilt() {
			EventHandler<DeviceEventArgs> eventHandler = this.deviceIOBuilt;
			if (eventHandler != null) {
				eventHandler(this, new DeviceEventArgs(this));
			}
		}


		public override string ToString() {
			// The device part looks like: classification ["name"][ID:3 1]. Without a node,
			// "[UNHOSTED]" is appended. With one, the node and one-based index are appended, e.g.
			// [node.1], followed by [online] or [not online].
			string text = string.Format("{0} [\"{1}\"][ID:{2}]", this.Rebuild, this.FindStream, this.RegisterMenu);
			TreeNodeDictionary treeNodeDictionary = this.CleanToolbox;
			if (treeNodeDictionary == null) {
				return string.Format("{0}[{1}]", text, "UNHOSTED");
			}
			string str = string.Format("[{0}.{1}]", treeNodeDictionary, this.DisableConfig + 1);
			return string.Format("{0}{1}[{2}]", text, str, this.FormatWindow ? "online" : "not online");
		}


		/// <summary>
		/// One line each for the device, every stored collection, its input dictionaries then
		/// output dictionaries, and each dictionary's editors.
		/// </summary>
		public virtual string NavigatePlugin() {
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(this.ToString());
			foreach (StreamResolver deviceIO in this.HidePlugin) {
				stringBuilder.AppendLine(deviceIO.ToString());
				foreach (VectorDictionary kqp in deviceIO.ToggleDevice) {
					stringBuilder.AppendLine(kqp.ToString());
					foreach (ServerEditor kv in kqp.OpenConfig) {
						stringBuilder.AppendLine(kv.ToString());
					}
				}
				foreach (VectorDictionary kqp2 in deviceIO.QuoteDeployment) {
					stringBuilder.AppendLine(kqp2.ToString());
					foreach (ServerEditor kv2 in kqp2.OpenConfig) {
						stringBuilder.AppendLine(kv2.ToString());
					}
				}
			}
			return stringBuilder.ToString();
		}


		/// <summary>
		/// The host domain is deregistered before the host is disposed. The dictionaries of both
		/// sides are passed to Utils.NetworkAttributeAspectToken under the list lock. Clearing
		/// LoadDisk only traces, clearing the host drops its subscriptions, and clearing the node
		/// sets FormatWindow false, which then finds no host to update. base.Dispose runs even if a
		/// step throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				if (disposing) {
					Host batchBuildSolution = this.BatchBuildSolution;
					if (batchBuildSolution != null) {
						VectorResolver environment = this.LoadDisk;
						if (environment != null) {
							environment.Services.SortPlugin<IManagesDomains>().Deregister(new Address[] {
							batchBuildSolution.Address
						});
						}
						batchBuildSolution.Dispose();
					}
					List<StreamResolver> obj = this.deviceIOCollections;
					lock (obj) {
						Utils.NetworkAttributeAspectToken.DeployCommand(this.deviceIOCollections.SelectMany<StreamResolver, VectorDictionary>(x => x.ToggleDevice));
						Utils.NetworkAttributeAspectToken.DeployCommand(this.deviceIOCollections.SelectMany<StreamResolver, VectorDictionary>(x => x.QuoteDeployment));
					}
					this.LoadDisk = null;
					this.BatchBuildSolution = null;
					this.CleanToolbox = null;
				}
			}
			finally {
				base.Dispose(disposing);
			}
		}


		private void ForwardSettingsChanged(object sender, ImageType e) {
			// Overwrites DeviceIndex on the incoming args object itself, so settings from a
			// collection reach listeners as this device's settings.
			e.DeviceIndex = this.DisableConfig;
			this.UncheckMenu(e);
		}
	}
}
