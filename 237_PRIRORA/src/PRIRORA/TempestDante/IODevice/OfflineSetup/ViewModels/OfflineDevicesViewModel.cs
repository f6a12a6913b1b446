/*
 * Keeps a list of offline device view models and a list of supported classification names in step
 * with the offline setup service, and forwards create, delete, link and configure commands to that
 * service. The constructor asks two import containers to supply the offline setup callback and the
 * net query callback. Once both callbacks exist and report a subscription, any state change or
 * update notification makes it fetch fresh data; otherwise it clears both lists. Each fetched
 * device array goes through UpdateUI into LoadContext, which inserts, reorders, updates and
 * removes view models so the list matches the service order. Changes to the list and to each child
 * view model are re-raised as property and collection events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.ViewModels
{
    public class OfflineDevicesViewModel : ViewModel
    {
        /// <summary>
        /// Sentinel returned by GetViewModelId when no view model has the uid;
        /// GetDeviceViewModelOrCreateNew treats it as a request to build a new view model.
        /// </summary>
        private const int NEW_DEVICE_CONFIG = -1;
        /// <summary>
        /// The only mutable device list; outside code sees it only through the read-only Devices
        /// wrapper, so every change goes through this class.
        /// </summary>
        private readonly ObservableCollection<OfflineDeviceViewModel> m_devices = new ObservableCollection<OfflineDeviceViewModel>();
        private readonly ObservableCollection<string> m_supportedClassifications = new ObservableCollection<string>();
        private ReadOnlyObservableCollection<string> m_readonlySupportedClassifications;
        private ReadOnlyObservableCollection<OfflineDeviceViewModel> m_readOnlyDevices;

        public ReadOnlyObservableCollection<string> SupportedClassifications
        {
            get { return m_readonlySupportedClassifications; }
            private set { m_readonlySupportedClassifications = value; }
        }

        public ReadOnlyObservableCollection<OfflineDeviceViewModel> Devices
        {
            get { return m_readOnlyDevices; }
            private set { m_readOnlyDevices = value; }
        }

        public OfflineDevicesViewModel()
        {
            // Both wrappers are built once, before any container callback can run, so Devices and
            // SupportedClassifications are never null when the service handlers fire.
            SupportedClassifications = new ReadOnlyObservableCollection<string>(m_supportedClassifications);
            Devices = new ReadOnlyObservableCollection<OfflineDeviceViewModel>(m_devices);
            // Every insert, move, remove or clear on the private list is forwarded as a "Devices"
            // property change and as DevicesCollectionChanged.
            m_devices.CollectionChanged += DevicesOnCollectionChanged;

            TempestDante.IODevice.OfflineSetup.ViewModels.Imports.Instance.CallWhenReady(SetServicesObjects);
            SolraLor.ViewModels.Imports.Instance.CallWhenReady(SetSolraLorCallbackObject);
        }

        /// <summary>
        /// Looks up the domain whose address comes from the device's DeviceHostId in the domains
        /// cache; the "as" cast gives null when no domain is found or the domain is not a Host.
        /// </summary>
        private static Host GetHostForDevice(OfflineDevice offlineDevice)
        {
            PriroraAssert.Assert(offlineDevice != null);
            // ReSharper disable once PossibleNullReferenceException
            return SolraLor.ViewModels.Imports.Instance.UseComponent<SolraLor.Remote.Domains.DomainsCache, Host>(domainsCache =>
            {
                return domainsCache.GetDomain(new Address(offlineDevice.DeviceHostId)) as Host;
            });
        }

        private OfflineSetupServiceCallback m_offlineSetupServiceCallback;
        private NetQueryServiceCallback m_netQueryServiceCallback;
        /// <summary>
        /// True only when both callbacks have been supplied and both report IsSubscribed, so data
        /// is loaded only while both services are usable.
        /// </summary>
        private bool AllServicesAreReady => m_offlineSetupServiceCallback != null && m_offlineSetupServiceCallback.IsSubscribed && m_netQueryServiceCallback != null && m_netQueryServiceCallback.IsSubscribed;

        private void SetServicesObjects(Container container)
        {
            PriroraAssert.Assert(container != null);
            m_offlineSetupServiceCallback = container.Get<OfflineSetupServiceCallback>();
            PriroraAssert.Assert(m_offlineSetupServiceCallback != null);
            m_offlineSetupServiceCallback.SubscriptionStateChanged += OfflineSetupServiceStateChanged;
            m_offlineSetupServiceCallback.CollectionUpdated += OfflineDeviceCollectionUpdateReceived;
            m_offlineSetupServiceCallback.ConfigurationUpdated += OfflineDeviceConfigurationUpdateReceived;

            // Runs after each of the two container callbacks; while the other callback is still
            // missing, AllServicesAreReady is false and this clears the lists instead of loading.
            InitializeViewModel();
        }

        private void UnregisterFromServices()
        {
            if (m_offlineSetupServiceCallback != null)
            {
                m_offlineSetupServiceCallback.CollectionUpdated -= OfflineDeviceCollectionUpdateReceived;
                m_offlineSetupServiceCallback.SubscriptionStateChanged -= OfflineSetupServiceStateChanged;
                m_offlineSetupServiceCallback.ConfigurationUpdated -= OfflineDeviceConfigurationUpdateReceived;
            }
        }

        private void SetSolraLorCallbackObject(Container container)
        {
            PriroraAssert.Assert(container != null);
            m_netQueryServiceCallback = container.Get<NetQueryServiceCallback>();
            PriroraAssert.Assert(m_netQueryServiceCallback != null);
            m_netQueryServiceCallback.SubscriptionStateChanged += SolraLorServiceStateChanged;

            // Same shared entry point as SetServicesObjects, so whichever callback arrives second
            // triggers the first real load.
            InitializeViewModel();
        }

        private void UnregisterFromSolralorCallback()
        {
            if (m_netQueryServiceCallback != null)
            {
                m_netQueryServiceCallback.SubscriptionStateChanged -= SolraLorServiceStateChanged;
            }
        }

        private void SolraLorServiceStateChanged(object sender, EventArgs e)
        {
            InitializeViewModel();
        }

        private void OfflineSetupServiceStateChanged(object sender, EventArgs e)
        {
            InitializeViewModel();
        }

        /// <summary>
        /// Collection and configuration updates both trigger a full reload of the device array
        /// rather than a change to one item.
        /// </summary>
        private void OfflineDeviceCollectionUpdateReceived(object sender, EventArgs e)
        {
            UpdateOfflineDeviceList();
        }

        private void OfflineDeviceConfigurationUpdateReceived(object sender, OfflineDeviceValueEventArgs e)
        {
            UpdateOfflineDeviceList();
        }

        /// <summary>
        /// Called on every subscription change of either service: a lost subscription empties both
        /// lists, and a restored one refetches devices and classifications.
        /// </summary>
        private void InitializeViewModel()
        {
            if (AllServicesAreReady)
            {
                UpdateOfflineDeviceList();
                LoadSupportedClassifications();
            }
            else
            {
                CleanData();
            }
        }

        /// <summary>
        /// Linear search by uid; returns null when no view model has that uid.
        /// </summary>
        private OfflineDeviceViewModel GetDeviceViewModel(int uid)
        {
            return m_devices.FirstOrDefault(offlineDeviceViewModel => offlineDeviceViewModel.Uid == uid);
        }

        /// <summary>
        /// Returns the current index of the view model with this uid, or NEW_DEVICE_CONFIG (-1)
        /// when it is not in the list.
        /// </summary>
        private int GetViewModelId(int uid)
        {
            for (int i = 0; i < Devices.Count; i++)
            {
                if (Devices[i].Uid == uid)
                {
                    return i;
                }
            }
            return NEW_DEVICE_CONFIG;
        }

        /// <summary>
        ///     Find a device view model with the specified ID or creates a new one if the id is invalid or
        ///     move the old view model to a new position. If something went wrong, null is returned.
        /// </summary>
        private OfflineDeviceViewModel GetDeviceViewModelOrCreateNew(int viewModelId, int newPosition, OfflineDevice offlineDevice)
        {
            // Only the create path uses offlineDevice, so an existing index with a null device is
            // allowed.
            PriroraAssert.Assert(viewModelId >= 0 || offlineDevice != null);

            OfflineDeviceViewModel deviceViewModel;
            if (viewModelId == NEW_DEVICE_CONFIG)
            {
                Host host = GetHostForDevice(offlineDevice);
                // A device whose host domain is not cached is not inserted; the null return tells
                // LoadContext not to advance the position.
                if (host == null)
                {
                    return null;
                }
                deviceViewModel = new OfflineDeviceViewModel(offlineDevice, host);
                // The child's PropertyChanged is hooked here and unhooked wherever a view model
                // leaves the list (LoadContext removal and ClearViewModelData).
                deviceViewModel.PropertyChanged += PropertyChanged;
                m_devices.Insert(newPosition, deviceViewModel);
            }
            else if (viewModelId == newPosition)
            {
                deviceViewModel = Devices[viewModelId];
            }
            else
            {
                deviceViewModel = Devices[viewModelId];
                // Example: the list is [B, A] and the service sends [A, B]. At position 0, A is
                // found at index 1, so Move(1, 0) gives [A, B]. At position 1, B is already at
                // index 1, so the middle branch keeps it in place.
                m_devices.Move(viewModelId, newPosition);
            }
            return deviceViewModel;
        }

        /// <summary>
        /// Returns false when no view model has this uid, or when its actual device view model is
        /// not a DanteDeviceViewModel; otherwise it returns the HasBeenBrowsed LED state.
        /// </summary>
        public bool IsDeviceBrowsed(ushort offlineSetupDeviceUid)
        {
            OfflineDeviceViewModel deviceViewModel = GetDeviceViewModel(offlineSetupDeviceUid);
            if (deviceViewModel == null)
            {
                return false;
            }
            DanteDeviceViewModel danteDeviceViewModel = deviceViewModel.ActualDeviceViewModel as DanteDeviceViewModel;
            return (danteDeviceViewModel != null && danteDeviceViewModel.HasBeenBrowsed.BoolLedState);
        }

        /// <summary>
        ///     Load ALL offline devices into the viewmodel
        /// </summary>
        private void LoadContext(OfflineDevice[] offlineDevicesSetupDeviceUids)
        {
            PriroraAssert.Assert(offlineDevicesSetupDeviceUids != null);
            // Walking the service array in order and placing each listed item at the next index
            // makes the list mirror the service order. Items before that index are already placed,
            // so a known device is always found there or later, and Move only shifts it forward
            // into place.
            int position = 0;
            for (int i = 0; i < offlineDevicesSetupDeviceUids.Length; i++)
            {
                OfflineDevice offlineDevice = offlineDevicesSetupDeviceUids[i];
                int viewModelId = GetViewModelId(offlineDevice.Uid);
                OfflineDeviceViewModel deviceViewModel = GetDeviceViewModelOrCreateNew(viewModelId, position, offlineDevice);
                if (deviceViewModel != null)
                {
                    // Position advances only for items that are now in the list, so a skipped
                    // device leaves no gap and the next device takes its slot.
                    position++;
                }
                // New view models were just built from this device, so only existing ones are
                // refreshed. An existing one keeps its old data when no host is found for it.
                if (deviceViewModel != null && viewModelId != NEW_DEVICE_CONFIG)
                {
                    Host host = GetHostForDevice(offlineDevice);
                    if (host != null)
                    {
                        deviceViewModel.UpdateFromOfflineDevice(offlineDevice, host);
                    }
                }
            }

            // Uids from the whole service array, whether or not each device got a view model, are
            // used to find stale entries.
            HashSet<UInt16> offlineSetupDeviceUids = new HashSet<UInt16>(offlineDevicesSetupDeviceUids.Select(offlineDevice => offlineDevice.Uid));

            // The ToArray snapshot lets the loop below remove items from m_devices without
            // changing the sequence it is iterating.
            var toBeRemoved = Devices.Where(offlineDeviceViewModel => !offlineSetupDeviceUids.Contains(offlineDeviceViewModel.Uid)).ToArray();

            foreach (var deviceViewModel in toBeRemoved)
            {
                deviceViewModel.PropertyChanged -= PropertyChanged;
                m_devices.Remove(deviceViewModel);
            }
        }

        private void UpdateOfflineDeviceList()
        {
            // The getter is passed on rather than called here, so GetDevices decides what a null
            // result means before any change to the list.
            Imports.Instance.AccessService<IOfflineSetupService>(offlineSetupService => GetDevices(offlineSetupService.GetOfflineDevices));
        }

        private void LoadSupportedClassifications()
        {
            Imports.Instance.AccessService<IOfflineSetupService>(offlineSetupService => GetIdentifiers(offlineSetupService.GetSupportedDeviceClassifications));
        }

        private void CleanData()
        {
            UpdateUI(ClearViewModelData, false);
        }

        private void GetDevices(Func<OfflineDevice[]> getOfflineDevicesFunc)
        {
            // A null array leaves the current list untouched; only a non-null array, even an empty
            // one, reaches LoadContext, and an empty one removes every device.
            OfflineDevice[] offlineDevices = getOfflineDevicesFunc();
            if (offlineDevices == null)
            {
                return;
            }
            UpdateUI(() => LoadContext(offlineDevices), false);
        }

        private void GetIdentifiers(Func<string[]> getSupportedDeviceClassificationFunc)
        {
            string[] supportedIdentifiers = getSupportedDeviceClassificationFunc();
            if (supportedIdentifiers == null)
            {
                return;
            }
            // The classification list is cleared and refilled as a whole, so names dropped by the
            // service disappear and duplicates are not merged.
            UpdateUI(() =>
            {
                m_supportedClassifications.Clear();
                supportedIdentifiers.ForEach(SupportedClassificationsAdd);
            }, false);
        }

        private void SupportedClassificationsAdd(string newIdentifier)
        {
            m_supportedClassifications.Add(newIdentifier);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Public events are cleared first, so the collection changes from CleanData no
                // longer reach DevicesCollectionChanged subscribers; the service handlers are
                // detached afterwards.
                if (disposing)
                {
                    DevicesCollectionChanged = null;
                    NewConfigurationCreated = null;
                    ConfigurationLinked = null;

                    CleanData();
                    UnregisterFromSolralorCallback();
                    UnregisterFromServices();
                }
            }
            finally
            {
                // The base Dispose runs even if clearing or unsubscribing throws.
                base.Dispose(disposing);
            }
        }

        private void ClearViewModelData()
        {
            // Handlers are detached before Clear, because Clear drops the references without going
            // through the LoadContext removal path.
            foreach (OfflineDeviceViewModel deviceViewModel in Devices)
            {
                deviceViewModel.PropertyChanged -= PropertyChanged;
            }
            m_devices.Clear();
            m_supportedClassifications.Clear();
        }

        /// <summary>
        ///     Create a new config with the specified classification.
        ///     Returns newly added ConfigId on success
        /// </summary>
        public UInt16? CreateNewConfigurationWithClassification(string classificationName)
        {
            // classificationName must not be null, since Equals is called on it. The match with
            // "Generic" is exact and case-sensitive; that name gets the generic-device call with
            // the fixed arguments 32 and 32, and any other name gets the classification call.
            OfflineDevice offlineDevice = Imports.Instance.AccessService<IOfflineSetupService, OfflineDevice>(service =>
            {
                if (classificationName.Equals("Generic"))
                {
                    return service.CreateUnassignedGenericOfflineDevice(32,32);
                }
                return service.CreateUnassignedOfflineDevice(classificationName);
            });
            if (offlineDevice != null)
            {
                // NewConfigurationCreated is raised before the uid is returned, and the device
                // list is not changed here; it changes only when the service reports a new device
                // array.
                OnNewConfigurationCreated(offlineDevice);
                return offlineDevice.Uid;
            }
            return null;
        }

        /// <summary>
        ///     Create a new config with the specified device name and classification.
        ///     Returns newly added ConfigId on success
        /// </summary>
        public UInt16? CreateNewConfigurationForDevice(string deviceName, string classificationName)
        {
            // Same flow as the classification variant, but the device name is assigned at
            // creation; a null result means no event and a null return.
            OfflineDevice offlineDevice = Imports.Instance.AccessService<IOfflineSetupService, OfflineDevice>(service => service.CreateAssignedOfflineDevice(deviceName, classificationName));
            if (offlineDevice != null)
            {
                OnNewConfigurationCreated(offlineDevice);
                return offlineDevice.Uid;
            }
            return null;
        }

        public void DeleteConfiguration(int configId)
        {
            // The int id is cast to ushort without a range check, so in C#'s default unchecked
            // context 65536 becomes 0. The local list is left alone until the service reports a
            // new array.
            Imports.Instance.AccessServiceAsync<IOfflineSetupService>(service => service.DeleteOfflineDevice((ushort)configId));
        }

        public void RelinkDeviceOnConfiguration(string deviceName, int configId)
        {
            Imports.Instance.AccessServiceAsync<IOfflineSetupService>(service => service.ReassignOfflineDevice((ushort)configId, deviceName));
            // ConfigurationLinked is raised right after the reassign request is issued; the code
            // does not look at the outcome of that request.
            OnConfigurationLinked(configId);
        }

        public void UnlinkDeviceFromConfiguration(int configId)
        {
            Imports.Instance.AccessServiceAsync<IOfflineSetupService>(service => service.DeassignOfflineDevice((ushort)configId));
        }

        public void ConfigureGenericDevice(int configId, int inputs, int outputs)
        {
            Imports.Instance.AccessServiceAsync<IOfflineSetupService>(service => service.ConfigureGenericDeviceConfiguration((ushort)configId, (uint)inputs, (uint)outputs));
        }

        public event EventHandler DevicesCollectionChanged;

        protected virtual void OnDevicesCollectionChanged(EventArgs args)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler handler = DevicesCollectionChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void DevicesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            OnPropertyChanged("Devices");
            // The NotifyCollectionChangedEventArgs are passed on as plain EventArgs, so
            // subscribers can cast back to get the action and items.
            OnDevicesCollectionChanged(notifyCollectionChangedEventArgs);
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Any property change on any child device is reported as a change of "Devices"; only a
            // "DeviceDomain" change also raises DeviceDomainUpdated.
            OnPropertyChanged("Devices");
            if (propertyChangedEventArgs.PropertyName.Equals("DeviceDomain"))
            {
                OfflineDeviceViewModel offlineDeviceViewModel = sender as OfflineDeviceViewModel;
                if (offlineDeviceViewModel != null)
                {
                    OnDeviceDomainUpdated(offlineDeviceViewModel);
                }
            }
        }

        /// <summary>
        ///     DeviceDomain of offlineDevice was updated
        /// </summary>
        public event EventHandler DeviceDomainUpdated;

        private void OnDeviceDomainUpdated(OfflineDeviceViewModel sender)
        {
            EventHandler handler = DeviceDomainUpdated;
            if (handler != null)
            {
                // The sender is the child OfflineDeviceViewModel whose domain changed, not this
                // list view model.
                handler(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     New Configuration Created
        /// </summary>
        public event EventHandler<OfflineDeviceValueEventArgs> NewConfigurationCreated;

        private void OnNewConfigurationCreated(OfflineDevice offlineDevice)
        {
            EventHandler<OfflineDeviceValueEventArgs> handler = NewConfigurationCreated;
            if (handler != null)
            {
                // The created OfflineDevice travels in the event args, so subscribers get the
                // service's result before any refreshed list arrives.
                handler(this, new OfflineDeviceValueEventArgs(offlineDevice));
            }
        }

        /// <summary>
        ///     Device was linked with configuration on offline setup page
        /// </summary>
        public event EventHandler<IntValueEventArgs> ConfigurationLinked;

        private void OnConfigurationLinked(int configId)
        {
            EventHandler<IntValueEventArgs> handler = ConfigurationLinked;
            if (handler != null)
            {
                // The config id is passed as given, before the ushort cast used in the service
                // call.
                handler(this, new IntValueEventArgs(configId));
            }
        }
    }
}
