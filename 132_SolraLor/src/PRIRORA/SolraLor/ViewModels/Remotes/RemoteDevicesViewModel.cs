/*
 * Keeps two UI-bound lists of device view models: remote hosts taken from the import services, and
 * local slot devices built from the domains cache. Imports arrive later. InjectImports subscribes
 * to the callback and cache events, builds the local devices and loads the remote hosts. Later
 * host changes are resolved on background tasks. List changes are marshalled to the UI through
 * UpdateUI, and each list is guarded by its own lock object. Every change to the remote list
 * rewires online-state handlers, recomputes CanPurge and raises DevicesCollectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Locals;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

// ReSharper disable LocalizableElement

namespace PRIRORA.SolraLor.ViewModels.Remotes
{
	public class RemoteDevicesViewModel : ViewModel
	{
		private static readonly SeverityTraceSource ss = new SeverityTraceSource("RemoteDevicesViewModel");

		private bool canPurge;

		private NetQueryServiceCallback netQueryServiceCallback;
		private DomainsCache domainsCache;

		/// <summary>
		/// True only while local devices were requested and none have been added yet;
		/// BuildLocalDevices reads and clears it under localDeviceSyncObject, so a failed build is
		/// retried on the next subscription.
		/// </summary>
		private bool waitForDevices;

		private readonly ObservableCollection<RemoteDeviceViewModel> remoteDevices = new ObservableCollection<RemoteDeviceViewModel>();
		/// <summary>
		/// The read-only wrappers sit over the same backing lists, so bound views see every change
		/// while outside callers cannot modify the lists.
		/// </summary>
		private readonly ReadOnlyObservableCollection<RemoteDeviceViewModel> readOnlyRemoteDevices;

		private readonly ObservableCollection<LocalDeviceViewModel> localDevices = new ObservableCollection<LocalDeviceViewModel>();
		private readonly ReadOnlyObservableCollection<LocalDeviceViewModel> readOnlyLocalDevices;

		public ReadOnlyObservableCollection<RemoteDeviceViewModel> Devices => readOnlyRemoteDevices;

		public ReadOnlyObservableCollection<LocalDeviceViewModel> LocalDevices => readOnlyLocalDevices;

		/// <summary>
		/// Every read or write of a backing list in this class takes the matching lock, because
		/// background tasks read the lists while the UI thread mutates them.
		/// </summary>
		private readonly object remoteDeviceCollectionSyncObject = new object();
		private readonly object localDeviceSyncObject = new object();

		public RemoteDevicesViewModel(bool buildLocalDevices = false)
		{
			waitForDevices = buildLocalDevices;

			readOnlyRemoteDevices = new ReadOnlyObservableCollection<RemoteDeviceViewModel>(remoteDevices);
			readOnlyLocalDevices = new ReadOnlyObservableCollection<LocalDeviceViewModel>(localDevices);

			// Hooked before any device exists, so each device added later gets its IsOnlineChanged
			// handler and triggers a CanPurge recompute.
			lock (remoteDeviceCollectionSyncObject) remoteDevices.CollectionChanged += RemoteDevicesCollectionChanged;

			// Until InjectImports runs, domainsCache is null and BuildLocalDevices returns without
			// doing anything.
			Imports.Instance.CallWhenReady(InjectImports);
		}

		// local devices handling

		private void BuildLocalDevices()
		{
			// Holding the lock for the whole scan makes calls from InjectImports and a
			// subscription change run one after the other. The second call then finds the flag
			// already cleared. Example: if only slots 3 and 7 resolve to Slot domains, two view
			// models are queued; if none resolve, nothing is queued and the flag stays set.
			lock (localDeviceSyncObject)
			{
				if (!waitForDevices) return;

				if (domainsCache == null) return;

				Domain domain = domainsCache.GetDomain(new Address("1.18"));

				// Only a SubHost supplies the name passed to each local device; a missing domain
				// or any other kind returns early with the flag still set.
				if (!(domain is SubHost subHost)) return;

				var newLocalDevices = new List<LocalDeviceViewModel>();

				for (var slotId = 1; slotId <= 48; slotId++)
				{
					var slotDomain = domainsCache.GetDomain(new Address("1.18." + slotId)) as Slot;
					if (slotDomain == null) continue;

					var deviceVM = new LocalDeviceViewModel(slotDomain, subHost.Name);
					newLocalDevices.Add(deviceVM);
				}

				if (newLocalDevices.Count > 0)
				{
					// The lambda runs later on the UI thread, outside the outer lock, so it takes
					// the lock again before touching the list.
					UpdateUI(() =>
					{
						lock (localDeviceSyncObject)
							localDevices.AddRange(newLocalDevices);
					}, false);

					// Cleared at once rather than inside the UI callback, so a second call cannot
					// queue the same slots again before the first add runs.
					waitForDevices = false;
				}
			}
		}

		// remote devices handling

		public RemoteDeviceViewModel[] GetDevicesCopy()
		{
			// Returns a snapshot, so callers can enumerate it on any thread while the UI thread
			// changes the list.
			lock (remoteDeviceCollectionSyncObject)
				return remoteDevices.ToArray();
		}

		public LocalDeviceViewModel[] GetLocalDevicesCopy()
		{
			lock (localDeviceSyncObject)
				return localDevices.ToArray();
		}

		/// <summary>
		/// True when at least one listed remote device is offline; CanPurgeNeedsUpdate assigns it
		/// on the UI thread, and the event fires only when the value actually changes.
		/// </summary>
		public bool CanPurge
		{
			get { return canPurge; }
			private set
			{
				if (canPurge == value) return;
				canPurge = value;
				OnPropertyChanged(nameof(CanPurge));
			}
		}

		/// <summary>
		/// Each import is optional; when one is missing, the field keeps its earlier value and
		/// subscriptions.
		/// </summary>
		private void InjectImports(UtilsLib.Container imports)
		{
			var newNetQueryServiceCallback = imports.Get<NetQueryServiceCallback>();
			if (newNetQueryServiceCallback != null)
			{
				netQueryServiceCallback = newNetQueryServiceCallback;

				netQueryServiceCallback.SubscriptionStateChanged += ServiceSubscriptionStateChanged;
				netQueryServiceCallback.DomainGroupChanged += DomainGroupChanged;
				netQueryServiceCallback.DomainToBeDeregistered += DomainToBeDeregistered;
			}

			var newDomainsCache = imports.Get<DomainsCache>();
			if (newDomainsCache != null)
			{
				domainsCache = newDomainsCache;

				domainsCache.Invalidated += DomainsCacheInvalidated;
			}

			// State already present when the imports arrive is loaded here; later changes come in
			// through the subscribed handlers.
			BuildLocalDevices();
			InitializeRemoteDevices();
		}
		/// <summary>
		/// Detaches exactly the handlers InjectImports attached, so the services stop calling into
		/// this view model after disposal.
		/// </summary>
		private void UnInjectImports()
		{
			if (netQueryServiceCallback != null)
			{
				netQueryServiceCallback.SubscriptionStateChanged -= ServiceSubscriptionStateChanged;
				netQueryServiceCallback.DomainGroupChanged -= DomainGroupChanged;
				netQueryServiceCallback.DomainToBeDeregistered -= DomainToBeDeregistered;
			}

			if (domainsCache != null)
			{
				domainsCache.Invalidated -= DomainsCacheInvalidated;
			}
		}

		private void InitializeRemoteDevices()
		{
			// Fetches all remote host domains, drops nulls and wraps each host in a view model;
			// with none found, nothing is queued.
			RemoteDeviceViewModel[] newRemoteDeviceViewModels = RemotesExtensions.GetAllRemoteDeviceHostDomains(Imports.Instance, ss)
				.WhereNotNull()
				.Select(n => new RemoteDeviceViewModel(n))
				.ToArray();

			if (newRemoteDeviceViewModels.Length == 0) return;

			// Children are registered before the UI add is queued. Hosts already listed when the
			// add runs are skipped and detached again as children.
			AddChildren(newRemoteDeviceViewModels.Cast<ViewModel>());
			UpdateUI(() =>
			{
				RemoteDeviceViewModel[] duplicates;
				lock (remoteDeviceCollectionSyncObject)
				{
					// GetRemoteDevice takes the same lock again, which Monitor allows on the same
					// thread. Example: if a host-change task listed host A after the fetch, the
					// new A view model counts as a duplicate and is left out.
					duplicates = newRemoteDeviceViewModels.Where(n => GetRemoteDevice(n.DeviceDomain.Domain.Address.HostID) != null).ToArray();
					remoteDevices.AddRange(newRemoteDeviceViewModels.Except(duplicates).ToArray());
				}

				foreach (RemoteDeviceViewModel duplicate in duplicates)
					RemoveChild(duplicate);
			}, false);
		}

		private void ClearRemoteDevicesAndAllDependents()
		{
			// Clear all remote devices and their dependents in the UI.
			//
			UpdateUI(() =>
			{
				RemoteDeviceViewModel[] oldDevices;
				// The snapshot and the Clear happen under one lock, so no device can slip in
				// between them unseen. Handlers are then detached outside the lock.
				lock (remoteDeviceCollectionSyncObject)
				{
					oldDevices = remoteDevices.ToArray();
					remoteDevices.Clear();
				}

				foreach (RemoteDeviceViewModel oldDevice in oldDevices)
				{
					oldDevice.DeviceDomain.IsOnlineChanged -= DeviceIsOnlineChanged;
					RemoveChild(oldDevice);
				}
			}, false);
		}

		/// <summary>
		/// Resolves to true only if every deletion request for an offline device reports success.
		/// Online devices are skipped without affecting the result, and an empty array gives true.
		/// The lists are not changed here. An exception is logged and yields false, unless the
		/// process is set to terminate on unhandled exceptions; then it is rethrown.
		/// </summary>
		public Task<bool> DeleteOfflineDevicesAsync(RemoteDeviceViewModel[] remoteDeviceViewModels)
		{
			return Task.Run(() =>
			{
				ThreadManager.AddAndSetDebugName("RemoteDevicesViewModel.DeleteDevice");

				try
				{
					var noFailure = true;

					foreach (RemoteDeviceViewModel remoteDeviceViewModel in remoteDeviceViewModels)
					{
						DomainViewModel deviceDomain = remoteDeviceViewModel.DeviceDomain;

						if (deviceDomain.IsOnline)
						{
							ss.TraceEvent(TraceEventType.Information, 0, "Device {0} is not offline, so not submitting request to delete it.", remoteDeviceViewModel.DeviceDomain);
							continue;
						}

						HostID hostId = deviceDomain.Domain.Address.HostID;
						if (!Imports.Instance.AccessService<IDomainsManagementService, bool>(mgr => mgr.DeleteOfflineHost(hostId))) noFailure = false;
					}

					return noFailure;
				}
				catch (Exception ex)
				{
					ss.TraceEvent(TraceEventType.Error, 0, "DeleteOfflineDeviceAsync: Exception: {0}", ex);

					if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;

					return false;
				}
				finally
				{
					ThreadManager.ClearDebugName();
				}
			});
		}

		/// <summary>
		/// Returns without calling the service when nothing offline is listed. Exceptions are
		/// logged and always swallowed, unlike in DeleteOfflineDevicesAsync.
		/// </summary>
		public Task PurgeOfflineDevicesAsync()
		{
			return Task.Run(() =>
			{
				ThreadManager.AddAndSetDebugName("RemoteDevicesViewModel.PurgeOfflineDevices");

				try
				{
					if (!CanPurge) return;

					Imports.Instance.AccessService<IDomainsManagementService>(mgr => mgr.PurgeOfflineHosts());
				}
				catch (Exception ex)
				{
					ss.TraceEvent(TraceEventType.Error, 0, "PurgeOfflineDevicesAsync: Exception: {0}", ex);
				}
				finally
				{
					ThreadManager.ClearDebugName();
				}

			});
		}

		private void CanPurgeNeedsUpdate()
		{
			// Runs the check on the UI thread against a snapshot, so it does not hold the lock
			// while raising property change.
			UpdateUI(() => CanPurge = GetDevicesCopy().Any(n => !n.DeviceDomain.IsOnline), false);
		}

		public RemoteDeviceViewModel GetRemoteDevice(HostID hostId)
		{
			// The default HostID is never a valid key; the result is the first device with that
			// host ID, or null.
			PriroraAssert.Assert(hostId != HostID.Default, "hostId != HostID.Default");
			lock (remoteDeviceCollectionSyncObject)
				return remoteDevices.FirstOrDefault(n => n.DeviceDomain.Domain.Address.HostID == hostId);
		}

		private void QueueHostIdForAddOrUpdate(Address hostAddress)
		{
			// The host lookup runs on a thread-pool task so the event thread is not blocked. A
			// resolvable host is added; otherwise any listed device for that host is removed.
			Task.Run(() =>
			{
				ThreadManager.AddAndSetDebugName(string.Format("RemoteDevicesViewModel.HandleDomainGroupChanged[{0}]", hostAddress));

				try
				{
					HostID hostId = hostAddress.HostID;
					Host domain = RemotesExtensions.GetRemoteDeviceHostDomain(Imports.Instance, hostId, ss);

					if (domain != null)
						AddRemoteDevice(domain);
					else
						RemoveRemoteDevice(hostId);
				}
				catch (Exception ex)
				{
					ss.TraceEvent(TraceEventType.Error, 0, "HandleDomainGroupChanged: Exception: {0}", ex);

					if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
				}
				finally
				{
					ThreadManager.ClearDebugName();
				}
			});
		}

		private void AddRemoteDevice([NotNull] Host hostDomain)
		{
			PriroraAssert.Assert(hostDomain != null, "hostDomain != null");

			// Two queued tasks for the same host can both pass this check; the UI add checks again
			// under the lock, so the host is listed once.
			RemoteDeviceViewModel oldDevice = GetRemoteDevice(hostDomain.Address.HostID);
			if (oldDevice != null)
			{
				ss.TraceEvent(TraceEventType.Warning, 0, "Device {0} has already been added.", oldDevice);
				return;
			}

			var newDevice = new RemoteDeviceViewModel(hostDomain);
			// The child is registered before the UI add is queued; if registration fails, nothing
			// is queued.
			if (!AddChildren(newDevice))
			{
				ss.TraceEvent(TraceEventType.Error, 0, "Failed to add {0} as child.", newDevice);
				return;
			}

			UpdateUI(() =>
			{
				bool added;
				lock (remoteDeviceCollectionSyncObject)
				{
					added = GetRemoteDevice(hostDomain.Address.HostID) == null;
					if (added) remoteDevices.Add(newDevice);
				}

				// The task that loses the race undoes its child registration, so only the listed
				// instance stays a child.
				if (!added) RemoveChild(newDevice);
			}, false);
		}

		private void RemoveRemoteDevice(HostID hostId)
		{
			PriroraAssert.Assert(hostId != HostID.Default, "hostId != HostID.Default");

			RemoteDeviceViewModel existingDevice = GetRemoteDevice(hostId);

			// this can happen if we're deleting an offline device or purging offline 
			// devices which immediately trigger a remote device changed event.
			if (existingDevice == null) return;

			// Child removal happens at once, while the list removal waits for the UI thread, so a
			// GetRemoteDevice call in between still finds the device.
			RemoveChild(existingDevice);

			UpdateUI(() =>
			{
				lock (remoteDeviceCollectionSyncObject)
					remoteDevices.Remove(existingDevice);
			}, false);
		}

		private void RemoteDevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Runs on the thread that changed the list. Added devices get their domain's
			// IsOnlineChanged handler, and removed devices lose it, so only listed devices drive
			// CanPurge.
			if (e.NewItems != null)
			{
				foreach (DomainViewModel newDevice in e.NewItems.OfType<RemoteDeviceViewModel>().Select(n => n.DeviceDomain))
					newDevice.IsOnlineChanged += DeviceIsOnlineChanged;
			}

			if (e.OldItems != null)
			{
				foreach (DomainViewModel oldDevice in e.OldItems.OfType<RemoteDeviceViewModel>().Select(n => n.DeviceDomain))
					oldDevice.IsOnlineChanged -= DeviceIsOnlineChanged;
			}

			CanPurgeNeedsUpdate();
			// Clear raises Reset with no OldItems, so after a cache invalidation handlers see an
			// empty change. ClearRemoteDevicesAndAllDependents removes those devices' hooks itself.
			FireDevicesCollectionChanged(e.NewItems != null ? e.NewItems.OfType<RemoteDeviceViewModel>().ToList() : null, e.OldItems != null ? e.OldItems.OfType<RemoteDeviceViewModel>().ToList() : null);
		}

		private void DeviceIsOnlineChanged(object sender, EventArgs e)
		{
			CanPurgeNeedsUpdate();
		}

		[UsedImplicitly]
		private void ServiceSubscriptionStateChanged(object sender, EventArgs eventArgs)
		{
			// Only a change to the subscribed state reloads; losing the subscription leaves both
			// lists as they are.
			if (((NetQueryServiceCallback)sender).IsSubscribed)
			{
				BuildLocalDevices();
				InitializeRemoteDevices();
			}
		}

		[UsedImplicitly]
		private void DomainGroupChanged(object sender, IdEventArgs<Address> eventArgs)
		{
			Address hostAddress = eventArgs.Id;
			// Only host-level addresses describe a remote device; changes to other addresses are
			// ignored.
			if (!hostAddress.IsHostID) return;

			QueueHostIdForAddOrUpdate(hostAddress);
		}

		[UsedImplicitly]
		private void DomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
		{
			Address hostId = e.Item;

			if (!hostId.IsHostID) return;

			RemoveRemoteDevice(hostId.HostID);
		}

		[UsedImplicitly]
		private void DomainsCacheInvalidated(object sender, EventArgs eventArgs)
		{
			ClearRemoteDevicesAndAllDependents();
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// All cleanup is skipped when called from a finalizer; base.Dispose still runs
				// from the finally block.
				if (!disposing) return;

				UnInjectImports();

				lock (remoteDeviceCollectionSyncObject)
				{
					// Detach event handlers from all children.
					foreach (RemoteDeviceViewModel d in remoteDevices)
					{
						d.DeviceDomain.IsOnlineChanged -= DeviceIsOnlineChanged;
					}
					// The collection handler is removed before Clear, so clearing raises no
					// CanPurge update and no DevicesCollectionChanged.
					remoteDevices.CollectionChanged -= RemoteDevicesCollectionChanged;
					remoteDevices.Clear();
				}
				netQueryServiceCallback = null;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		
		#region RemoteDevicesCollectionChanged event related code

		public event EventHandler DevicesCollectionChanged;

		/// <summary>
		/// Raises the event with no device lists, so subscribers receive EventArgs.Empty.
		/// </summary>
		protected virtual void OnDevicesCollectionChanged()
		{
			FireDevicesCollectionChanged(null, null);
		}

		private void FireDevicesCollectionChanged(List<RemoteDeviceViewModel> added, List<RemoteDeviceViewModel> removed)
		{
			// Copying the delegate first means an unsubscribe on another thread cannot null it
			// between the check and the call.
			EventHandler devicesCollectionChanged = DevicesCollectionChanged;
			if (devicesCollectionChanged != null)
			{
				IEnumerable<RemoteDeviceViewModel> addedList = added;
				addedList = addedList ?? Enumerable.Empty<RemoteDeviceViewModel>();
				
				IEnumerable<RemoteDeviceViewModel> removedList = removed;
				removedList = removedList ?? Enumerable.Empty<RemoteDeviceViewModel>();

				// Added and removed devices are merged into one list of name and classification
				// entries, each built with a null first argument.
				List<DanteDeviceInformation> information = addedList.Concat(removedList).Select(n=> new DanteDeviceInformation(null, n.DeviceDomain.Name, n.Classification)).ToList();

				// Example: one device added gives list-carrying args with one entry; a Reset from
				// Clear carries no items and gives EventArgs.Empty.
				devicesCollectionChanged(this, information.Any() ? new DanteDeviceListValueEventArgs(information) : EventArgs.Empty);
			}
		}

		#endregion
	}
}
