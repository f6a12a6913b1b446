/*
 * Turns the device list published by the Settings child into one device element: none, a single
 * device view model, or a stack built from the first two. The concrete settings type of each entry
 * selects a factory, and a type without a factory leaves no element. Change requests from the
 * current element are forwarded to ChangeSettings. Changes that ChangeSettings reports from the
 * server are passed back to the element's IncreaseTextFileAndAddCommand. Replacing the element
 * disposes the old one and updates HostsStack, and LoadInScope registers the child controls under
 * fixed names, numbering the array controls from 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.ViewModel.Versioning;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.IO.Device
{
    public class DevicesViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("IO.Device.DevicesViewModel");

        /// <summary>
        /// Maps an exact runtime settings type to the constructor of its view model; filled once in
        /// the constructor and never changed afterwards.
        /// </summary>
        private readonly Dictionary<Type, DeviceViewModelFactory> m_deviceFactories;
        private readonly IHostsDevices m_devicesHost;
        /// <summary>
        /// Sets how many ADC gain controls CreateChildren builds.
        /// </summary>
        private readonly int m_ioCount;
        private DeviceElementViewModel m_deviceElement;
        private bool m_hostsStack;
        private DeviceClassificationsViewModel m_supportedClassifications;
        private SettingsViewModel m_settings;
        private ChangeSettingsViewModel m_changeSettings;
        private SettingsViewModel m_conflictingSettings;
        private SettingsViewModel m_redundantDeviceSettings;
        private ResolveConflictsViewModel m_resolveConflicts;
        private SetDeviceViewModel m_setDevice;
        private VersionListAssignerControlViewModel m_firmware;
        private SelectableRealAssignerControlData[] m_adcGains;
        private SelectableRealAssignerControlData[] m_dacGains;
        private LedSwitchAssignerControlViewModel[] m_attentionLedsClearers;

        /// <summary>
        /// Guards the compare, dispose and swap of m_deviceElement in the DeviceElement setter.
        /// </summary>
        private readonly object m_deviceElementLock = new object();
        public DevicesViewModel(IHostsDevices devicesHost, int ioCount)
        {
            this.m_devicesHost = devicesHost;
            this.m_ioCount = ioCount;

            this.m_deviceFactories = CreateDeviceFactories(devicesHost);

            // Children must exist before the two subscriptions below, which dereference Settings
            // and ChangeSettings.
            CreateChildren();

            Settings.SettingsChanged += OnSettingsChanged;
            ChangeSettings.SettingChangedInServer += OnSettingChangedInServer;
        }

        /// <summary>
        /// Builds the fixed child view models and registers them with the container; the property
        /// assignments sit inside the argument list, so each child is stored and added in one step.
        /// </summary>
        private void CreateChildren()
        {
            base.AddChildren(
                this.SupportedClassifications = new DeviceClassificationsViewModel(),
                this.Settings = new SettingsViewModel(),
                this.ChangeSettings = new ChangeSettingsViewModel(),
                this.ConflictingSettings = new SettingsViewModel(),
                this.ResolveConflicts = new ResolveConflictsViewModel(),
                this.SetDevice = new SetDeviceViewModel(),
                this.Firmware = new VersionListAssignerControlViewModel()
            );

            // One ADC gain per ioCount: 8 gives eight controls, named AdcGain1 to AdcGain8 by
            // LoadInScope; 0 gives an empty array, and a negative count makes Enumerable.Range
            // throw.
            this.AdcGains = Enumerable.Range(1, this.m_ioCount).Select(i => new SelectableRealAssignerControlData()).ToArray();
            AddChildren(this.AdcGains);

            // Two DAC gain controls and, below, two attention LED clearers, whatever ioCount is.
            this.DacGains = Enumerable.Range(1, 2).Select(i => new SelectableRealAssignerControlData()).ToArray();
            AddChildren(this.DacGains);

            AddChildren(AttentionLedsClearers = Enumerable.Range(1, 2).Select(i => new LedSwitchAssignerControlViewModel()).ToArray());
        }

        /// <summary>
        /// Each factory casts with as; because CreateDeviceViewModel looks up the exact runtime
        /// type, the cast always matches.
        /// </summary>
        private static Dictionary<Type, DeviceViewModelFactory> CreateDeviceFactories(IHostsDevices devicesHost)
        {
            return new Dictionary<Type, DeviceViewModelFactory>
            {
                { typeof(D3232Settings), settings => new D3232ViewModel(devicesHost, settings as D3232Settings) },
                { typeof(GenericMadiDeviceSettings), settings => new GenericMadiDeviceViewModel(devicesHost, settings as GenericMadiDeviceSettings) },
                { typeof(Ml3232Settings), settings => new Ml3232ViewModel(devicesHost, settings as Ml3232Settings) },
                { typeof(MlI32Settings), settings => new MlI32ViewModel(devicesHost, settings as MlI32Settings) },
                { typeof(MlO32Settings), settings => new MlO32ViewModel(devicesHost, settings as MlO32Settings) },
            };
        }

        public IHostsDevices DevicesHost
        {
            get { return this.m_devicesHost; }
        }

        public DeviceClassificationsViewModel SupportedClassifications
        {
            get { return this.m_supportedClassifications; }
            private set { this.m_supportedClassifications = value; }
        }

        public SettingsViewModel Settings
        {
            get { return this.m_settings; }
            private set { this.m_settings = value; }
        }

        public ChangeSettingsViewModel ChangeSettings
        {
            get { return this.m_changeSettings; }
            private set { this.m_changeSettings = value; }
        }

        public SettingsViewModel ConflictingSettings
        {
            get { return this.m_conflictingSettings; }
            private set { this.m_conflictingSettings = value; }
        }

        /// <summary>
        /// Not created or added as a child here; it stays null until the internal setter assigns
        /// it, and LoadInScope does not register it.
        /// </summary>
        public SettingsViewModel RedundantDeviceSettings
        {
            get { return this.m_redundantDeviceSettings; }
            internal set { this.m_redundantDeviceSettings = value; }
        }

        public ResolveConflictsViewModel ResolveConflicts
        {
            get { return this.m_resolveConflicts; }
            private set { this.m_resolveConflicts = value; }
        }

        public SetDeviceViewModel SetDevice
        {
            get { return this.m_setDevice; }
            private set { this.m_setDevice = value; }
        }

        public VersionListAssignerControlViewModel Firmware
        {
            get { return this.m_firmware; }
            private set { this.m_firmware = value; }
        }

        public SelectableRealAssignerControlData[] AdcGains
        {
            get { return this.m_adcGains; }
            private set { this.m_adcGains = value; }
        }

        public SelectableRealAssignerControlData[] DacGains
        {
            get { return this.m_dacGains; }
            private set { this.m_dacGains = value; }
        }

        public LedSwitchAssignerControlViewModel[] AttentionLedsClearers
        {
            get { return this.m_attentionLedsClearers; }
            private set { this.m_attentionLedsClearers = value; }
        }

        public DeviceElementViewModel DeviceElement
        {
            get { return this.m_deviceElement; }
            // Setting the same instance again does nothing; otherwise the previous element is
            // disposed inside the lock and the new one's change requests are subscribed.
            private set
            {
                bool isStack = false;

                lock (this.m_deviceElementLock)
                {
                    if (this.m_deviceElement == value)
                    {
                        return;
                    }

                    if (this.m_deviceElement != null)
                    {
                        this.m_deviceElement.Dispose();
                    }

                    this.m_deviceElement = value;

                    if (this.m_deviceElement != null)
                    {
                        this.m_deviceElement.RequestChangeSettings += OnRequestChangeSettings;

                        // Only a DeviceStackViewModel counts as a stack; a single device or null
                        // clears HostsStack.
                        isStack = this.m_deviceElement is DeviceStackViewModel;
                    }
                }
                // The notification and the HostsStack update run after the lock is released, so
                // handlers never run while it is held.
                OnPropertyChanged();

                this.HostsStack = isStack;
            }
        }

        public bool HostsStack
        {
            get { return this.m_hostsStack; }
            private set
            {
                if (this.m_hostsStack == value)
                {
                    return;
                }
                this.m_hostsStack = value;
                OnPropertyChanged();
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Goes through the setter, so the current element is disposed as well.
                    DeviceElement = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
 
        private void OnSettingsChanged(object sender, EventArgs e)
        {
            SettingsViewModel vm = sender as SettingsViewModel;
            PriroraAssert.Assert(vm != null);

            // The whole element is rebuilt on every change, even when the same devices come back.
            UpdateDeviceElement(vm.All);
        }

        private void UpdateDeviceElement(IList<DeviceSettings> devices)
        {
            // A null or empty list means no device, so the element is cleared and the old one
            // disposed.
            if (devices == null || devices.Count == 0)
            {
                DeviceElement = null;
                return;
            }

            DeviceViewModelBase one = CreateDeviceViewModel(devices[0]);
            // The first entry's settings type has no factory.
            if (one == null)
            {
                DeviceElement = null;
                return;
            }

            if (devices.Count == 1)
            {
                DeviceElement = one;
                return;
            }

            // Entries after the second are ignored; three devices give a stack of the first two.
            DeviceViewModelBase two = CreateDeviceViewModel(devices[1]);
            if (two == null)
            {
                // The first view model never reaches DeviceElement, so the setter would not
                // dispose it; it is disposed here instead.
                one.Dispose();
                DeviceElement = null;
                return;
            }

            DeviceElement = CreateDeviceStack(one, two);
        }

        private void OnSettingChangedInServer(object sender, DeviceIOSettingsValueEventArgs e)
        {
            // Read once into a local so the element checked for null is the one used below.
            DeviceElementViewModel stackElementToChange = DeviceElement;
            if (stackElementToChange == null)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "{0} Received notification that settings have changed, but no device element is configured", this);
                return;
            }

            s_trace.TraceEvent(TraceEventType.Verbose, 0, "{0} got changed settings {1} on {2}.{3}",
                this.DevicesHost,
                e.Settings,
                e.DeviceIndex,
                e.SettingsIndex);

            // The element decides whether it can apply the settings; its boolean result is not
            // used here.
            stackElementToChange.IncreaseTextFileAndAddCommand(e);
        }

        private void OnRequestChangeSettings(DeviceIOSettingsValueEventArgs e)
        {
            ChangeSettingsViewModel cvm = ChangeSettings;
            if (cvm != null)
            {
                cvm.RequestChange(e);
            }
        }
 
        private DeviceViewModelBase CreateDeviceViewModel(DeviceSettings settings)
        {
            Dictionary<Type, DeviceViewModelFactory> map = m_deviceFactories;
            DeviceViewModelFactory fn;
            // The lookup uses the exact runtime type, so a settings class derived from a
            // registered one gets no view model; an unknown type returns null instead of throwing.
            if (map == null || !map.TryGetValue(settings.GetType(), out fn)) return null;
            return fn(settings);
        }

        private static DeviceStackViewModel CreateDeviceStack(DeviceViewModelBase first, DeviceViewModelBase second)
        {
            PriroraAssert.Assert(first != null);
            PriroraAssert.Assert(second != null);

            return new DeviceStackViewModel(first, second);
        }

        /// <summary>
        /// Registers each single child under a fixed name, then registers the array elements with a
        /// prefix numbered from 1; the two DAC gains become DacGain1 and DacGain2.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            var vms = new Dictionary<IBuildsAssignerControl, string>
            {
                { this.SupportedClassifications, "SupportedDeviceClassifications" },
                { this.Settings, "DevicesSettings" },
                { this.ChangeSettings, "ChangeDeviceSettings" },
                { this.ConflictingSettings, "ConflictingDevicesSettings" },
                { this.ResolveConflicts, "ResolveDeviceConflict" },
                { this.SetDevice, "SetDevice" },
                { this.Firmware, "DeviceFirmware" },
            };

            assignerScope.BuildAssignerControls(vms);

            Action<IEnumerable<IBuildsAssignerControl>, string> addVms = (controls, prefix) =>
                assignerScope.BuildAssignerControls(controls.Select((vm, n) => new { vm, n = n + 1 }).ToDictionary(x => x.vm, x => prefix + x.n));

            addVms(this.AdcGains, "AdcGain");
            addVms(this.DacGains, "DacGain");
            addVms(this.AttentionLedsClearers, "ClearAttentionLeds");
        }

        /// <summary>
        /// The signature that every entry of m_deviceFactories follows.
        /// </summary>
        private delegate DeviceViewModelBase DeviceViewModelFactory(DeviceSettings settings);
    }
}
