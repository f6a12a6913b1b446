/*
 * Backs the external-control setup page: it keeps a list of OSC devices and exposes the settings
 * of whichever device is currently selected. A DisplayChanged event from OscDevicesIpSettings
 * rebuilds OscDevices from the device settings it carries and sorts them by display index. An
 * IntValueChanged event from SelectedDeviceIndex re-resolves the selection. Both paths end in
 * UpdateSelectedDevice, which picks the device whose DeviceIndex equals the selected index. The
 * device list is cleared, refilled and searched under one lock. LoadInScope must run against an
 * assigner scope so that each child control is bound to its "ExternalControl.*" key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    public class ExternalControlSetupViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region [Fields]

        /// <summary>
        /// Null whenever no listed device's DeviceIndex equals SelectedDeviceIndex.IntValue; it is
        /// written only through the SelectedDevice setter so that change notifications fire.
        /// </summary>
        private OscDeviceViewModel selectedDevice;

        /// <summary>
        /// Lock shared by the clear-and-refill in OnOscDevicesIpSettingsChanged and the search in
        /// UpdateSelectedDevice, so the search waits for a rebuild to finish.
        /// </summary>
        private readonly object syncObject;

        private ValueDisplayStringViewModel consoleOscIpAddress;

        private IntAssignerControlViewModel selectedDeviceIndex;

        private OscDevicesIpSettingsAssignerControlViewModel oscDevicesIpSettings;

        private ObservableCollection<OscDeviceViewModel> oscDevices;

        private ExternalControl.OscParametersAssignerControlViewModel selectedDeviceRealParameters;

        private ExternalControl.OscParametersAssignerControlViewModel selectedDeviceSwitchParameters;

        private ValueDisplayStringViewModel selectedDeviceIpAddress;

        private ValueDisplayStringViewModel selectedDeviceIncomingPort;

        private ValueDisplayStringViewModel selectedDeviceHostRxPort;

        private ValueDisplayStringViewModel selectedDeviceName;

        private LedSwitchAssignerControlViewModel selectedDeviceParameterEcho;

        private LedSwitchAssignerControlViewModel selectedDeviceEnabled;

        #endregion

        #region [Ctor]

        public ExternalControlSetupViewModel()
        {
            syncObject = new object();

            var devices = new ObservableCollection<OscDeviceViewModel>();
            // The assignment expression yields the collection, so the same instance becomes both a
            // child and OscDevices. Later rebuilds change it in place and never replace it.
            AddChildren(OscDevices = devices);

            // SelectedDeviceIndex starts at 0, so the device whose DeviceIndex is 0 becomes
            // selected as soon as a device list arrives, if that list contains one.
            AddChildren(new UIFramework.ViewModel[]
            {
                // Setup devices and console IP addresses and ports
                OscDevicesIpSettings = new OscDevicesIpSettingsAssignerControlViewModel(),
                ConsoleOscIpAddress = new ValueDisplayStringViewModel(),

                // Read/write device settings
                SelectedDeviceIndex = new IntAssignerControlViewModel(0),
                SelectedDeviceRealParameters = new ExternalControl.OscParametersAssignerControlViewModel(),
                SelectedDeviceSwitchParameters = new ExternalControl.OscParametersAssignerControlViewModel(),
                SelectedDeviceIpAddress = new ValueDisplayStringViewModel(),
                SelectedDeviceIncomingPort = new ValueDisplayStringViewModel(),
                SelectedDeviceHostRxPort = new ValueDisplayStringViewModel(),
                SelectedDeviceName = new ValueDisplayStringViewModel(),
                SelectedDeviceParameterEcho = new LedSwitchAssignerControlViewModel(),
                SelectedDeviceEnabled = new LedSwitchAssignerControlViewModel()
            });

            // These subscriptions are the only route by which the device list and the selection
            // change after construction.
            OscDevicesIpSettings.DisplayChanged += OnOscDevicesIpSettingsChanged;

            SelectedDeviceIndex.IntValueChanged += OnSelectedDeviceIndexChanged;
        }

        #endregion

        #region [Properties]

        public ValueDisplayStringViewModel ConsoleOscIpAddress
        {
            get
            {
                return consoleOscIpAddress;
            }

            set
            {
                consoleOscIpAddress = value;
            }
        }

        /// <summary>
        /// Derived value with no backing field; the SelectedDevice setter raises its change
        /// notification.
        /// </summary>
        public bool DeviceIsSelected
        {
            get
            {
                return SelectedDevice != null;
            }
        }

        public IntAssignerControlViewModel SelectedDeviceIndex
        {
            get
            {
                return selectedDeviceIndex;
            }

            set
            {
                selectedDeviceIndex = value;
            }
        }

        public OscDevicesIpSettingsAssignerControlViewModel OscDevicesIpSettings
        {
            get
            {
                return oscDevicesIpSettings;
            }

            set
            {
                oscDevicesIpSettings = value;
            }
        }

        public ObservableCollection<OscDeviceViewModel> OscDevices
        {
            get
            {
                return oscDevices;
            }

            set
            {
                oscDevices = value;
            }
        }

        public OscDeviceViewModel SelectedDevice
        {
            get
            {
                return selectedDevice;
            }

            // Raises DeviceIsSelected as well, because that value is computed from this one. The
            // notifications fire on every assignment, even when the same device is assigned again.
            private set
            {
                selectedDevice = value;
                OnPropertyChanged("SelectedDevice");
                OnPropertyChanged("DeviceIsSelected");
            }
        }

        public ExternalControl.OscParametersAssignerControlViewModel SelectedDeviceRealParameters
        {
            get
            {
                return selectedDeviceRealParameters;
            }

            set
            {
                selectedDeviceRealParameters = value;
            }
        }

        public ExternalControl.OscParametersAssignerControlViewModel SelectedDeviceSwitchParameters
        {
            get
            {
                return selectedDeviceSwitchParameters;
            }

            set
            {
                selectedDeviceSwitchParameters = value;
            }
        }

        public ValueDisplayStringViewModel SelectedDeviceIpAddress
        {
            get
            {
                return selectedDeviceIpAddress;
            }

            set
            {
                selectedDeviceIpAddress = value;
            }
        }

        public ValueDisplayStringViewModel SelectedDeviceIncomingPort
        {
            get
            {
                return selectedDeviceIncomingPort;
            }

            set
            {
                selectedDeviceIncomingPort = value;
            }
        }

        public ValueDisplayStringViewModel SelectedDeviceHostRxPort
        {
            get
            {
                return selectedDeviceHostRxPort;
            }

            set
            {
                selectedDeviceHostRxPort = value;
            }
        }

        public ValueDisplayStringViewModel SelectedDeviceName
        {
            get
            {
                return selectedDeviceName;
            }

            set
            {
                selectedDeviceName = value;
            }
        }

        public LedSwitchAssignerControlViewModel SelectedDeviceParameterEcho
        {
            get
            {
                return selectedDeviceParameterEcho;
            }

            set
            {
                selectedDeviceParameterEcho = value;
            }
        }

        public LedSwitchAssignerControlViewModel SelectedDeviceEnabled
        {
            get
            {
                return selectedDeviceEnabled;
            }

            set
            {
                selectedDeviceEnabled = value;
            }
        }

        #endregion

        #region [Methods]

        /// <summary>
        /// Rebuild the device list from the display settings
        /// </summary>
        private void OnOscDevicesIpSettingsChanged(object sender, EventArgs e)
        {
            // Any other EventArgs type, or a null one, fails the assertion and leaves the current
            // list untouched.
            OscDevicesIpSettingsValueEventArgs args = e as OscDevicesIpSettingsValueEventArgs;

            if (args == null)
            {
                PriroraAssert.Fail("Incorrect args.");
                return;
            }

            // A null list returns without changes, so the old devices and the selection stay. An
            // empty list instead clears OscDevices, and the selection then resolves to null.
            List<OscDeviceIpSettings> oscDeviceIpSettingsList = args.DeviceSettings;
            // Nothing to do, return
            if (oscDeviceIpSettingsList == null)
            {
                return;
            }

            var devices = new List<OscDeviceViewModel>();

            foreach (OscDeviceIpSettings oscDeviceIpSettings in oscDeviceIpSettingsList)
            {
                devices.Add(new OscDeviceViewModel(oscDeviceIpSettings.DeviceIndex, oscDeviceIpSettings.DeviceDisplayIndex, oscDeviceIpSettings.Name, oscDeviceIpSettings.DeviceType, oscDeviceIpSettings.IpAddress, oscDeviceIpSettings.IncomingPort, oscDeviceIpSettings.HostRxPort, oscDeviceIpSettings.DeviceEnabled));
            }

            // OrderBy is stable. Settings with display indexes 3, 1, 2 become the order 1, 2, 3,
            // and equal display indexes keep their incoming order.
            devices = devices.OrderBy(d => d.DeviceDisplayIndex).ToList();

            // The whole clear-and-refill happens under the lock, so UpdateSelectedDevice never
            // searches a partly rebuilt list.
            lock (syncObject)
            {
                OscDevices.Clear();

                devices.ForEach(AddOscDevice);
            }

            // Runs after the lock is released. The previous SelectedDevice object is no longer in
            // the list, so the selection must be resolved again against the new objects.
            UpdateSelectedDevice();
        }

        private void OnSelectedDeviceIndexChanged(object sender, EventArgs e)
        {
            UpdateSelectedDevice();
        }

        /// <summary>
        /// Searches OscDevices in display order under the lock and assigns either the first match
        /// or null. If two devices share a DeviceIndex, the one with the lower display index wins.
        /// </summary>
        private void UpdateSelectedDevice()
        {
            OscDeviceViewModel value = null;

            lock (syncObject)
            {
                value = OscDevices.FirstOrDefault(IsSelectedDevice);
            }

            // When no device matches, the selection is cleared.
            if (value != null)
            {
                SelectedDevice = value;
            }
            else
            {
                SelectedDevice = null;
            }
        }

        /// <summary>
        /// Part of ILoadsInAssignerScope: binds every child control to its key within the scope it
        /// is given.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Scoped children are loaded before the key map is built and handed to
            // Extensions.BuildAssignerControls together with the same scope.
            LoadAllScopedChildren(assignerScope);

            // Create display reference to control assigner mapping
            var assignerMapQueue = new Dictionary<IBuildsAssignerControl, string>
            {
                // Setup devices and console IP addresses and ports
                { OscDevicesIpSettings, "ExternalControl.OscDevicesIpSettings" },
                { ConsoleOscIpAddress, "ExternalControl.ConsoleOscIpAddress" },

                // Read/write device settings
                { SelectedDeviceIndex, "ExternalControl.SelectedDeviceIndex" },
                { SelectedDeviceRealParameters, "ExternalControl.SelectedDeviceRealParameters" },
                { SelectedDeviceSwitchParameters, "ExternalControl.SelectedDeviceSwitchParameters" },
                { SelectedDeviceIpAddress, "ExternalControl.SelectedDeviceIpAddress" },
                { SelectedDeviceIncomingPort, "ExternalControl.SelectedDeviceIncomingPort" },
                { SelectedDeviceHostRxPort, "ExternalControl.SelectedDeviceHostRxPort" },
                { SelectedDeviceName, "ExternalControl.SelectedDeviceName" },
                { SelectedDeviceParameterEcho, "ExternalControl.SelectedDeviceParameterEcho" },
                { SelectedDeviceEnabled, "ExternalControl.SelectedDeviceEnabled" }  
            };

            // Build assigner controls in load of assigner scope
            Extensions.BuildAssignerControls(assignerScope, assignerMapQueue);
        }

        // Batch build for adding devices to device list
        private void AddOscDevice(OscDeviceViewModel oscDevice)
        {
            // Queue in view models
            OscDevices.Add(oscDevice);
        }

        // Find index
        private bool IsSelectedDevice(OscDeviceViewModel currentOsc)
        {
            // Matches on DeviceIndex, not DeviceDisplayIndex. For example, an index value of 2
            // selects the device whose DeviceIndex is 2, wherever it sits in the sorted list.
            return currentOsc.DeviceIndex == SelectedDeviceIndex.IntValue;
        }

        #endregion
    }
}
