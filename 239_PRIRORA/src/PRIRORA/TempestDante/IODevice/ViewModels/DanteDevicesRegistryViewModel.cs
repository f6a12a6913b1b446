using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    /// <summary>
    /// Dante Devices Registry View Model
    /// </summary>
    public class DanteDevicesRegistryViewModel : ViewModel
    {
        /// <summary>
        /// The s_trace.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DanteDevicesRegistryViewModel");

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static DanteDevicesRegistryViewModel Instance
        {
            // Created on first access; Lazy gives a single thread-safe instance.
            get { return s_instance.Value; }
        }

        /// <summary>
        /// Gets a copy of the device view models currently existing in this registry
        /// </summary>
        /// <returns> Device ViewModels </returns>
        public DanteDeviceViewModel[] GetDeviceViewModelsCopy()
        {
            // Callers get a snapshot array, so later registry changes never affect what they
            // enumerate.
            lock (instanceToken)
                return _deviceViewModels.ToArray();
        }

        /// <summary>
        /// Registers a new device in the registry
        /// </summary>
        /// <param name="device">  </param>
        /// <param name="preparationAction"> Action to apply to the device immediately prior to registry, it
        /// must return true for the registry to add the device </param>
        public void Add(DanteDeviceViewModel device, Func<DanteDeviceViewModel, Boolean> preparationAction = null)
        {
            PriroraAssert.Assert(device != null);
            // The work is handed to UpdateUI, so the caller may return before the device is added.
            UpdateUI(() =>
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "Add: {0} ({1})",
                    device.Index, device.Classification.Name);
                // It is possible that the operating system may send notification this device is available multiple
                // times due to the way the dante device is configured on the client. Thus we need to check that we
                // have not encountered this device in the past.
                if (preparationAction != null)
                {
                    // Preparation (LoadDevice) runs outside the lock and before the duplicate
                    // check, so a repeated notification for the same object can run it twice.
                    if (!preparationAction(device))
                        return;
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "Add: Loading ViewModel ({0})",
                        device.GetType().Name);
                }
                Boolean hasRegisteredDevice = false;
                lock (instanceToken)
                {
                    // Contains uses the view models' equality, so the same device is never listed
                    // twice.
                    if (_deviceViewModels.Contains(device))
                        return;
                    _deviceViewModels.Add(device);
                    // Subscribed only once the device is in the list; removal and purge
                    // unsubscribe, so the registry tracks only listed devices.
                    device.IsValidChanged += DanteDeviceIsValidChanged;
                    if (device.IsValid)
                        hasRegisteredDevice = ViewModelsDeviceAvailable(device); // Do this inside the lock statement as we want to deterministically know if any device has availability
                }
                // The event is raised outside the lock so handlers can call back into the registry
                // without blocking it.
                if (hasRegisteredDevice)
                    OnValidDevicesCollectionChanged(new List<DanteDeviceViewModel>() { device });
            }, false);
        }

        /// <summary>
        /// Removes the specified device from the device registry
        /// </summary>
        /// <param name="index"> Zero-based index of the. </param>
        /// <param name="continuationAction">  </param>
        public void RemoveIndexedDevice(Int32 index, Action<DanteDeviceViewModel> continuationAction = null)
        {
            UpdateUI(() =>
            {
                List<DanteDeviceViewModel> removedDevices = new List<DanteDeviceViewModel>();
                Boolean hasRegisteredDeviceUnavailability = false;
                lock (instanceToken)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "RemoveIndexedDevice: {0}", index);
                    // An unknown index returns early, raising no event and calling no
                    // continuation.
                    if (_deviceViewModels.All(device => device.Index != index))
                        return; // We have nothing to remove, so return
                    // ToList takes a snapshot, because removing from the collection while
                    // enumerating it would throw.
                    foreach (DanteDeviceViewModel device in _deviceViewModels.Where(device => device.Index == index).ToList())
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "RemoveIndexedDevice: Device Found ({0})", device.Classification.Name);
                        device.IsValidChanged -= DanteDeviceIsValidChanged;
                        // Failing to remove is asserted but tolerated, so the device is still
                        // reported and unloaded.
                        if (!_deviceViewModels.Remove(device))
                        {
                            // ReSharper disable once ExplicitCallerInfoArgument
                            PriroraAssert.Assert(false);
                            // Out of Sync with list; no removal occurred, lets just
                            // forget about it rather than breaking any external code by raising an exception here
                        }
                        // Only devices that were in the available set count; an invalid device
                        // leaves silently, though it still gets its continuation.
                        hasRegisteredDeviceUnavailability |= ViewModelsDeviceUnavailable(device);
                        removedDevices.Add(device);
                    }
                }
                // Listeners hear about the unavailability before the continuation unloads the
                // devices.
                if (hasRegisteredDeviceUnavailability)
                    OnValidDevicesCollectionChanged(null, removedDevices);
                if (continuationAction != null)
                    foreach (DanteDeviceViewModel device in removedDevices)
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "RemoveIndexedDevice: Unloading ViewModel ({0})",
                            device.GetType().Name);
                        continuationAction(device);
                    }
            }, false);
        }

        /// <summary>
        /// Dante Device Is Valid Changed Event
        /// </summary>
        /// <param name="sender">  </param>
        /// <param name="e">  </param>
        private void DanteDeviceIsValidChanged(Object sender, EventArgs e)
        {
            DanteDeviceViewModel device = (DanteDeviceViewModel)sender;
            Boolean collectionStateChange;
            // This locks instanceToken, so it is excluded from Add, remove and purge.
            lock (instanceToken)
            {
                // Reports a change only when availability actually flips, so repeated IsValid
                // events with the same value raise nothing.
                collectionStateChange = device.IsValid
                    ? ViewModelsDeviceAvailable(device)
                    : ViewModelsDeviceUnavailable(device);
            }
            if (collectionStateChange)
                OnValidDevicesCollectionChanged(
                    device.IsValid ? new List<DanteDeviceViewModel>() { device } : null,
                    device.IsValid ? null : new List<DanteDeviceViewModel>() {device});
        }

        public event EventHandler ValidDevicesCollectionChanged;

        /// <summary>
        /// Called when [valid devices collection changed].
        /// </summary>
        /// <param name="newlyAvailableDevices"> The newly available devices. </param>
        /// <param name="newlyUnavailableDevices"> The newly unavailable devices. </param>
        private void OnValidDevicesCollectionChanged(List<DanteDeviceViewModel> newlyAvailableDevices = null, 
            List<DanteDeviceViewModel> newlyUnavailableDevices = null)
        {
            // Available and unavailable devices go into one flattened list, so a handler cannot
            // tell them apart from the arguments alone.
            ValidDevicesCollectionChanged?.Invoke(
                this,
                new DanteDeviceListValueEventArgs(
                    (newlyAvailableDevices ?? Enumerable.Empty<DanteDeviceViewModel>())
                        .Concat(newlyUnavailableDevices ?? Enumerable.Empty<DanteDeviceViewModel>())
                        .Select(
                            device =>
                                new DanteDeviceInformation(device.Index, device.Name.InputText,
                                    device.Classification)).ToList()));
        }

        /// <summary>
        /// Adds the provided device to the available device set, if it is not already held there
        /// </summary>
        /// <param name="device"> Not null - The device view model. </param>
        /// <returns> True return when the device set was changed, false otherwise (can be safely ignored) </returns>
        private Boolean ViewModelsDeviceAvailable(DanteDeviceViewModel device)
        {
            PriroraAssert.Assert(device != null);
            // HashSet.Add returns false for a device already present, which suppresses duplicate
            // notifications.
            return _availableDevices.Add(device);
        }

        /// <summary>
        /// Removes the provided device from the available device set, if it is held there
        /// </summary>
        /// <param name="device"> Not null - The device view model. </param>
        /// <returns> True return when the device set was changed, false otherwise (can be safely ignored) </returns>
        private Boolean ViewModelsDeviceUnavailable(DanteDeviceViewModel device)
        {
            PriroraAssert.Assert(device != null);
            return _availableDevices.Remove(device);
        }

        public void PurgeRegistry()
        {
            UpdateUI(() =>
            {
                List<DanteDeviceViewModel> droppedDevices = new List<DanteDeviceViewModel>();
                lock (instanceToken)
                {
                    // Copied first because the list is cleared before the event reports the
                    // dropped devices.
                    droppedDevices.AddRange(_deviceViewModels);
                    foreach (DanteDeviceViewModel device in _deviceViewModels)
                    {
                        device.IsValidChanged -= DanteDeviceIsValidChanged;
                        // Unlike RemoveIndexedDevice, unloading happens here inside the lock,
                        // before listeners are told.
                        device.UnloadAllAssignerChildren();
                    }
                    _deviceViewModels.Clear();
                    _availableDevices.Clear();
                    // Every registered device is reported, including ones that were never
                    // available, and the event is raised while the lock is held.
                    OnValidDevicesCollectionChanged(null, droppedDevices);
                }

            }, false);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DanteDevicesRegistryViewModel"/> class.
        /// </summary>
        private DanteDevicesRegistryViewModel()
        {
        }

        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    // Clearing the event first means disposal never notifies listeners.
                    ValidDevicesCollectionChanged = null;
                    lock (instanceToken)
                    {
                        foreach (DanteDeviceViewModel device in _deviceViewModels)
                            device.IsValidChanged -= DanteDeviceIsValidChanged;
                        // Devices are detached but not unloaded here, unlike PurgeRegistry.
                        _deviceViewModels.Clear();
                        _availableDevices.Clear();
                    }
                }
            }
            finally
            {
                // Base disposal always runs, even if clearing throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Guards both collections; they are always updated together.
        /// </summary>
        private readonly Object instanceToken = new Object();

        private readonly ObservableCollection<DanteDeviceViewModel> _deviceViewModels =
            new ObservableCollection<DanteDeviceViewModel>();

        /// <summary>
        /// The subset of registered devices whose IsValid is true; membership changes drive
        /// ValidDevicesCollectionChanged.
        /// </summary>
        private readonly HashSet<DanteDeviceViewModel> _availableDevices = new HashSet<DanteDeviceViewModel>();

        private static readonly Lazy<DanteDevicesRegistryViewModel> s_instance =
            new Lazy<DanteDevicesRegistryViewModel>(() => new DanteDevicesRegistryViewModel());
    }
}
