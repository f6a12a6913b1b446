using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.IODevice {
	/// <summary>
	/// A collection of <see cref="TeltanexToken"/>, keyed by <see cref="TeltanexToken.AllocatePath"/>,
	/// with methods for addition/removal and querying.
	/// </summary>
	public sealed class DeviceLoader: IEnumerable<TeltanexToken> {
		readonly Dictionary<int,TeltanexToken> devices = new Dictionary<int,TeltanexToken>();
		readonly object syncRoot = new object();

		/// <summary>
		/// A single static trace source is shared by all instances. Trace lines identify the
		/// instance through its ToString output in the {0} slot.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("IODevice.DeviceCollection",true);
		/// <summary>Gets the <see cref="SeverityTraceSource"/> instance for use by interested parties.</summary>
		/// <value>Instance of <see cref="SeverityTraceSource"/> to receive comments at any severity level.</value>
		public static SeverityTraceSource CloseConfig { get { return traceSource;} }

		/// <summary>
		/// Gets the <see cref="TeltanexToken"/> stored at the specified index.
		/// </summary>
		/// <param name='index'>
		/// Index (<see cref="TeltanexToken.AllocatePath"/>) of the <see cref="TeltanexToken"/>.
		/// </param>
		/// <returns>
		/// The <see cref="TeltanexToken"/> at <paramref name="index"/>, or null if there is none.
		/// </returns>
		public TeltanexToken DisableNode(int index) {
			lock (syncRoot) {
				TeltanexToken device;
				return devices.TryGetValue(index, out device) ? device : null;
			}
		}

		/// <summary>
		/// Determines whether a given <see cref="TeltanexToken"/> may be removed.
		/// </summary>
		/// <param name='device'>
		/// <see cref="TeltanexToken"/> to test.
		/// </param>
		/// <returns>
		/// True if either <see cref="TeltanexToken.QuoteAction"/> or
		/// <see cref="TeltanexToken.ChangeServer"/> is false.
		/// </returns>
		public bool ChangeMethod(TeltanexToken device) {
			// Yields false only when both flags are true. A device with QuoteAction=true and
			// ChangeServer=false still counts as removable.
			return (!device.QuoteAction || !device.ChangeServer);
		}

		/// <summary>
		/// Insert the specified device at an index based on <see cref="TeltanexToken.AllocatePath"/>.
		/// </summary>
		/// <param name='device'>
		/// <see cref="TeltanexToken"/> to add to the collection.
		/// </param>
		/// <returns>
		/// True if device is added; otherwise, false.
		/// </returns>
		/// <remarks>
		/// <para>Attempts to insert a <see cref="TeltanexToken"/> twice, or at an index that is
		/// already in use, leave the collection unchanged and return false.</para>
		/// <para>On successful return, <see cref="userDataAvailable"/> and <see cref="nameHandle"/>
		/// will have already occurred.</para>
		/// </remarks>
		internal bool FindDockingPane(TeltanexToken device) {
			// The Start and Stop traces bracket the whole call, including the event handlers. The
			// finally block writes the Stop trace even if a handler throws.
			CloseConfig.TraceEvent(TraceEventType.Start, 0, "{0} Add(\"{1}\")", this, device);
			try
			{
				lock (syncRoot) {
					if (!CoreAdd(device))
					{
						CloseConfig.TraceEvent(TraceEventType.Information, 0, "{0} Add(\"{1}\") failed to add to collection", this, device);
						return false;
					}
				}
				// Events are raised after the lock is released, so a handler that calls back into
				// this collection cannot deadlock on syncRoot, and other threads are not held up
				// while handlers run.
				OnAdded(new DeviceEventArgs(device));
				OnCollectionChanged();
				return true;
			}
			finally {
				CloseConfig.TraceEvent(TraceEventType.Stop, 0, "{0} Add(\"{1}\")", this, device);
			}
		}

		/// <summary>Results of <see cref="CleanTextFile"/> and <see cref="UnregisterProcess"/>.</summary>
		public enum TemplateInvoker {
			/// <summary>The <see cref="TeltanexToken"/> was not in the collection; nothing was removed.</summary>
			childHandler,
			/// <summary>The <see cref="TeltanexToken"/> does not test as removable; nothing was removed.</summary>
			sessionPosition,
			/// <summary>The <see cref="TeltanexToken"/> was removed.</summary>
			idInstance
		}

		/// <summary>
		/// Remove the specified <see cref="TeltanexToken"/> from the collection, and raise
		/// whatever events are appropriate.
		/// </summary>
		/// <param name='device'>
		/// <see cref="TeltanexToken"/> to remove from the collection.
		/// </param>
		/// <param name='mode'>
		/// <see cref="RegistryFactory"/> value controlling behavior.
		/// </param>
		/// <returns>
		/// <see cref="TemplateInvoker"/> value describing the outcome.
		/// </returns>
		/// <remarks>
		/// <para>Attempts to remove a <see cref="TeltanexToken"/> that is not already
		/// present will have no effect.</para>
		/// <para>When the device is removed, <see cref="containerInstance"/> and <see cref="nameHandle"/>
		/// will have already occurred.</para>
		/// </remarks>
		public TemplateInvoker CleanTextFile(TeltanexToken device, RegistryFactory mode) {
			CloseConfig.TraceEvent(TraceEventType.Start, 0, "{0} Remove(\"{1}\")", this, device);
			try
			{
				lock (syncRoot) {
					// The removability test and the removal happen under one lock, so another
					// thread cannot remove or re-add the device between the check and CoreRemove.
					if (mode == RegistryFactory.childHandler
						&& !ChangeMethod(device))
					{
						return TemplateInvoker.sessionPosition;
					}
					if (!CoreRemove(device))
					{
						return TemplateInvoker.childHandler;
					}
				}
				CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "{0} Remove(\"{1}\"): removed device", this, device);
				OnRemoved(new DeviceEventArgs(device));
				OnCollectionChanged();
				return TemplateInvoker.idInstance;
			}
			finally {
				CloseConfig.TraceEvent(TraceEventType.Stop, 0, "{0} Remove(\"{1}\")", this, device);
			}
		}

		/// <summary>
		/// Remove the <see cref="TeltanexToken"/> at a specified <see cref="TeltanexToken.AllocatePath"/>
		/// from the collection, and raise whatever events are appropriate.
		/// </summary>
		/// <param name='index'>
		/// Index of <see cref="TeltanexToken.AllocatePath"/> of <see cref="TeltanexToken"/> to remove.
		/// </param>
		/// <param name='device'>
		/// <see cref="TeltanexToken"/> found at <paramref name="index"/>, or null.
		/// </param>
		/// <param name='mode'>
		/// <see cref="RegistryFactory"/> value controlling behavior.
		/// </param>
		/// <returns>
		/// <see cref="TemplateInvoker"/> value describing the outcome.
		/// </returns>
		/// <remarks>
		/// <para>If there is no <see cref="TeltanexToken"/> at <paramref name="index"/>,
		/// <paramref name="device"/> will be null upon return.</para>
		/// <para>When the device is removed, <see cref="containerInstance"/> and <see cref="nameHandle"/>
		/// will have already occurred.</para>
		/// </remarks>
		public TemplateInvoker UnregisterProcess(int index,out TeltanexToken device,RegistryFactory mode) {
			CloseConfig.TraceEvent(TraceEventType.Start, 0, "{0} RemoveAtIndex({1})", this, index);
			try
			{
				lock (syncRoot) {
					// DisableNode takes syncRoot again. This is allowed because C# lock is
					// reentrant on the same thread.
					device = DisableNode (index);
					if (device == null)
					{
						CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAtIndex({1}): no device at index", this, index);
						return TemplateInvoker.childHandler;
					}
					if (mode == RegistryFactory.childHandler
						&& !ChangeMethod(device))
					{
						CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAtIndex({1}): removal of \"{2}\" was prohibited", this, index, device);
						return TemplateInvoker.sessionPosition;
					}
					// The return value is ignored. The device was just read from the dictionary
					// under the same lock, so it is present at its AllocatePath.
					CoreRemove(device);
				}
				CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAtIndex({1}): removed \"{2}\"", this, index, device);
				OnRemoved(new DeviceEventArgs(device));
				OnCollectionChanged();
				return TemplateInvoker.idInstance;
			}
			finally {
				CloseConfig.TraceEvent(TraceEventType.Stop, 0, "{0} RemoveAtIndex({1})", this, index);
			}
		}

		/// <summary>
		/// Remove all <see cref="TeltanexToken"/>s from the collection, subject to the value
		/// of <paramref name="mode"/>.
		/// </summary>
		/// <returns>
		/// The <see cref="TeltanexToken"/>s that were selected for removal.
		/// </returns>
		/// <param name='mode'>
		/// <see cref="RegistryFactory"/> value controlling behavior.
		/// </param>
		/// <remarks>
		/// <para>With <see cref="RegistryFactory.childHandler"/>, only <see cref="TeltanexToken"/>s that
		/// test as removable (<see cref="ChangeMethod"/>) are removed.  With
		/// <see cref="RegistryFactory.sessionPosition"/>, all <see cref="TeltanexToken"/>s are removed.
		/// A <see cref="containerInstance"/> event is raised for each removed <see cref="TeltanexToken"/>.</para>
		/// </remarks>
		internal TeltanexToken[] Exit(RegistryFactory mode) {
			CloseConfig.TraceEvent(TraceEventType.Start, 0, "{0} RemoveAll({1})", this, mode);
			try
			{
				TeltanexToken[] candidates;
				lock (syncRoot) {
					int count = devices.Count;
					// In sessionPosition mode every device is a candidate. In any other mode only
					// devices passing ChangeMethod are selected.
					candidates = (mode == RegistryFactory.sessionPosition)
						? devices.Values.ToArray()
						: devices.Values.Where(ChangeMethod).ToArray();
					// The returned array is empty and no removal events or collection-changed
					// event are raised.
					if (candidates.Length == 0)
					{
						return candidates;
					}
					// The logged number is the total count before removal, not the number of
					// candidates. With 5 devices of which 2 are removable in childHandler mode,
					// this reports 5.
					CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAll({1}): Attempting to remove {2} devices", this, mode, count);
					foreach (var device in candidates)
					{
						CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAll({1}): removing \"{2}\"", this, mode, device);
						CoreRemove(device);
					}
					// Compares against the count taken before filtering. Since CoreRemove of an
					// item just read from the dictionary should succeed, an unchanged count means
					// no candidate was actually removed, so no events are raised.
					if (devices.Count == count)
					{
						CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "{0} RemoveAll({1}): no devices removed", this, mode);
						return candidates;
					}
				}
				// Removed events are raised for every candidate, not only those whose CoreRemove
				// returned true. Once at least one removal changed the count, each candidate gets
				// an event.
				foreach (var device in candidates)
				{
					OnRemoved(new DeviceEventArgs(device));
				}
				OnCollectionChanged();
				return candidates;
			}
			finally {
				CloseConfig.TraceEvent(TraceEventType.Stop, 0, "{0} RemoveAll({1})", this, mode);
			}
		}

		bool CoreAdd(TeltanexToken device) {
			// Index uniqueness is checked before identity. A device whose slot is already taken
			// fails with a Verbose trace, and only a second insertion of the same device at a free
			// index reaches the Error trace below.
			if (devices.ContainsKey((int)device.AllocatePath))
			{
				CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "{0} CoreAdd({1}): already has a device at {2}", this, device, device.AllocatePath);
				return false;
			}
			// ContainsValue is a linear scan over all devices, so adding costs O(n) on top of the
			// key lookup.
			if (devices.ContainsValue(device))
			{
				CloseConfig.TraceEvent(TraceEventType.Error, 0, "{0} CoreAdd({1}): already in collection", this, device);
				return false;
			}
			devices.Add((int)device.AllocatePath,device);
			// Handlers are attached only after a successful insert and detached in CoreRemove.
			// This keeps at most one subscription per contained device, so forwarded events are
			// not duplicated.
			device.lastPath += HandleDeviceFormEditor;
			device.childSession += HandleDeviceVersionList;
			return true;
		}


		bool CoreRemove(TeltanexToken device) {
			// Removal is by identity first. A different device that reports the same AllocatePath
			// as a stored one is rejected here, and the stored device is left in place.
			if (!devices.ContainsValue(device))
			{
				CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "{0} CoreRemove({1}): device not in collection", this, device);
				return false;
			}
			// Removal is keyed on the device's current AllocatePath. If that value no longer
			// matches the key used at insertion, this fails with an Error trace and the device
			// stays stored and subscribed.
			if (!devices.Remove((int)device.AllocatePath))
			{
				CloseConfig.TraceEvent(TraceEventType.Error, 0, "{0} CoreRemove({1}): failed to remove device at {2}", this, device, device.AllocatePath);
				return false;
			}
			// Unsubscribing stops forwarding of this device's events once it is no longer in the
			// collection.
			device.lastPath -= HandleDeviceFormEditor;
			device.childSession -= HandleDeviceVersionList;
			return true;
		}

		void HandleDeviceFormEditor (object sender, FormEditor e)
		{
			// The device's own FormEditor argument is passed on unchanged, but listeners see this
			// collection as sender, so they cannot identify the device from the sender.
			OnFormEditor (e);
		}

		void HandleDeviceVersionList (object sender, VersionListValueEventArgs e)
		{
			// If sender is not a TeltanexToken, the `as` cast yields null, and listeners receive
			// DeviceEventArgs built from null.
			OnDeviceChanged (new DeviceEventArgs (sender as TeltanexToken));
		}

		/// <summary>
		/// Raised after a <see cref="TeltanexToken"/> has been added to the collection.
		/// </summary>
		/// <remarks>
		/// Event <see cref="object"/> sender property is this <see cref="DeviceLoader"/>;
		/// <see cref="EventArgs"/> is derived type <see cref="DeviceEventArgs"/>. 
		/// </remarks>
		public event EventHandler<DeviceEventArgs> userDataAvailable;
		void OnAdded(DeviceEventArgs e) {
			// Copying the delegate to a local keeps the null check and the invocation on the same
			// snapshot, so a concurrent unsubscribe cannot cause a null invocation.
			var handler = this.userDataAvailable;
			if (handler != null) {
				handler(this,e);
			}
		}

		/// <summary>
		/// Raised after a <see cref="TeltanexToken"/> has been removed from the collection.
		/// </summary>
		/// <remarks>
		/// Event <see cref="object"/> sender property is this <see cref="DeviceLoader"/>;
		/// <see cref="EventArgs"/> is derived type <see cref="DeviceEventArgs"/>. 
		/// </remarks>
		public event EventHandler<DeviceEventArgs> containerInstance;
		void OnRemoved(DeviceEventArgs e) {
			var handler = this.containerInstance;
			if (handler != null) {
				handler(this,e);
			}
		}
		/// <summary>
		/// Raised after the contents of the <see cref="DeviceLoader"/> collection have changed.
		/// </summary>
		/// <remarks>
		/// Event <see cref="object"/> sender property is this <see cref="DeviceLoader"/>;
		/// <see cref="EventArgs"/> is <see cref="EventArgs.Empty"/>. 
		/// </remarks>
		public event EventHandler nameHandle;
		void OnCollectionChanged() {
			var handler = this.nameHandle;
			if (handler != null) {
				handler(this,EventArgs.Empty);
			}
		}
		/// <summary>
		/// Forwards the <see cref="FormEditor"/> events raised by the contained <see cref="TeltanexToken"/>s.
		/// </summary>
		/// <remarks>
		/// Event <see cref="object"/> sender property is this <see cref="DeviceLoader"/>.
		/// </remarks>
		public event EventHandler<FormEditor> firstVersion;
		void OnFormEditor(FormEditor e) {
			var handler = this.firstVersion;
			if (handler != null)
			{
				handler(this,e);
			}
		}
		/// <summary>
		/// Raised when a contained <see cref="TeltanexToken"/> reports a version list value.
		/// </summary>
		/// <remarks>
		/// Event <see cref="object"/> sender property is this <see cref="DeviceLoader"/>;
		/// <see cref="EventArgs"/> is derived type <see cref="DeviceEventArgs"/>. 
		/// </remarks>
		public event EventHandler<DeviceEventArgs> nameLength;
		void OnDeviceChanged(DeviceEventArgs e) {
			var handler = this.nameLength;
			if (handler != null) {
				handler(this, e);
			}
		}
		/// <summary>
		/// Returns an enumerator that iterates through the collection of <see cref="TeltanexToken"/>s.
		/// </summary>
		/// <returns>
		/// An enumerator that can be used to iterate through the collection.
		/// </returns>
		/// <remarks>
		/// <para>The collection may be modified between enumerations.  Each enumerator is a snapshot of
		/// the collection as it was at the time <see cref="GetEnumerator"/> was called.</para>
		/// </remarks>
		public IEnumerator<TeltanexToken> GetEnumerator() {
			lock (syncRoot) {
				// ToList copies the values under the lock. The returned enumerator therefore sees
				// a snapshot and never throws on concurrent modification of the dictionary.
				return devices.Values.ToList().GetEnumerator();
			}
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		/// <summary>
		/// Value used to remove <see cref="TeltanexToken"/>s from <see cref="DeviceLoader"/>.
		/// </summary>
		public enum RegistryFactory {
			/// <summary>Test <see cref="ChangeMethod"/> before removal.</summary>
			childHandler,
			/// <summary>Remove <see cref="TeltanexToken"/> regardless of <see cref="ChangeMethod"/> value.</summary>
			sessionPosition
		};
	}
}
