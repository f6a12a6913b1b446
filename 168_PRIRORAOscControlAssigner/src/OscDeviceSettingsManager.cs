/*
 * Keeps one set of OSC device settings per protocol type, builds it from saved data or from
 * defaults, and reports the devices' IP settings to displays. BuildOscDevicesSettingsFromData is
 * the entry point: it tears down the current devices, fills a new list, subscribes to each
 * device's change events and then tries to build each device. Any name, address, port or enabled
 * change re-sends the whole sorted IP settings list through m_devicesIpSettingsFunction. Parameter
 * edits on the generic device only raise the ParameterDataChanged flag, which a caller reads and
 * clears. The device list and the set of protocols already added each have their own lock.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Net;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner.Functions;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner
{
    /// <summary>
    /// Singleton whose constructor only creates the display function and an empty list, so no
    /// device exists until BuildOscDevicesSettingsFromData runs.
    /// </summary>
    public class OscDeviceSettingsManager : Singleton<OscDeviceSettingsManager>
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("OscDeviceSettingsManager");

        public event EventHandler<OscDeviceTypeEventArgs> DeviceTypeChanged;

        /// <summary>
        /// Set when any custom device reports a parameter data change and stays true until
        /// ClearParameterDataChangedFlag, so several changes collapse into one pending flag.
        /// </summary>
        public bool ParameterDataChanged { get; private set; }

        public void ClearParameterDataChangedFlag()
        {
            ParameterDataChanged = false;
        }

        private readonly OscDevicesIpSettingsFunction m_devicesIpSettingsFunction;

        private readonly List<OscDeviceSettings> m_oscDeviceSettings;

        /// <summary>
        /// Protocol types that already have a device in the list being built; a restore uses it to
        /// add a default device for each mapped protocol the saved data lacked.
        /// </summary>
        private HashSet<OscDeviceType> m_protocolDeviceAdded = new HashSet<OscDeviceType>();

        /// <summary>
        /// Fixed one-based device index for each protocol. The key is the index stored in saved
        /// device data, and iterating this map decides which default devices are made.
        /// </summary>
        private static readonly Dictionary<int, OscDeviceType> s_deviceIndexOscProtocolMapping = new Dictionary<int, OscDeviceType>
        {
            { 1, OscDeviceType.Sigma },
            { 2, OscDeviceType.Lisa },
            { 3, OscDeviceType.Spacemap },
            { 4, OscDeviceType.Generic },
            { 5, OscDeviceType.DbSoundscape },
        };
        
        /// <summary>
        /// Display position of each protocol, stored as DeviceDisplayIndex; unlike the index map,
        /// it puts Generic (index 4) last, after DbSoundscape (index 5).
        /// </summary>
        private static readonly List<OscDeviceType> s_deviceProtocolDisplayOrder = new List<OscDeviceType>
        {
            OscDeviceType.Sigma,
            OscDeviceType.Lisa,
            OscDeviceType.Spacemap,
            OscDeviceType.DbSoundscape,
            OscDeviceType.Generic,
        };


        public OscDeviceSettingsManager()
        {
            m_devicesIpSettingsFunction = new OscDevicesIpSettingsFunction("OscDevicesIpSettings", AssignerRegularity.PerConsole, 0, 0);
            m_oscDeviceSettings = new List<OscDeviceSettings>();
        }

        /// <summary>
        /// Replaces the device list with one default device per mapped protocol. Change events are
        /// wired before the list is published, and each device is built afterwards outside the
        /// lock.
        /// </summary>
        private void BuildDefaultDevices()
        {
            var gridDevices = new List<OscDeviceSettings>();
            foreach (var deviceIndexToProtocolType in s_deviceIndexOscProtocolMapping)
            {
                var protocolType = deviceIndexToProtocolType.Value;
                var deviceIndex = deviceIndexToProtocolType.Key;

                lock (m_protocolDeviceAdded)
                {
                    m_protocolDeviceAdded.Add(protocolType);
                }

                var oscDeviceSetting = GenerateDefaultOscDeviceSettings(deviceIndex, protocolType);

                // Every name, address, port or enabled change on a device re-sends the full IP
                // settings list to displays.
                oscDeviceSetting.NameChanged += DeviceIpSettingsChangedHandler;
                oscDeviceSetting.IpAddressChanged += DeviceIpSettingsChangedHandler;
                oscDeviceSetting.IncomingPortChanged += DeviceIpSettingsChangedHandler;
                oscDeviceSetting.HostRxPortChanged += DeviceIpSettingsChangedHandler;
                oscDeviceSetting.DeviceEnabledChanged += DeviceIpSettingsChangedHandler;

                if (oscDeviceSetting is CustomOscDeviceSettings customDeviceSetting)
                {
                    customDeviceSetting.ParameterDataChanged += DeviceParameterSettingsChanged;
                }

                gridDevices.Add(oscDeviceSetting);
            }

            // Clear and refill happen under one lock, so readers that also lock see either the old
            // list or the complete new one, never a partly filled list.
            lock (m_oscDeviceSettings)
            {
                m_oscDeviceSettings.Clear();
                m_oscDeviceSettings.AddRange(gridDevices);
            }

            // False means the device is not registered for message handling, unlike the restore
            // path below.
            gridDevices.ForEach(oscDeviceSetting =>
            {
                oscDeviceSetting.TryBuildDevice(false);
            });
        }

        private int GetDeviceProtocolDisplayOrder(OscDeviceType protocolType)
        {
            // Returns the zero-based position in the display order. For example, DbSoundscape
            // gives 3; a type not in the list gives -1.
            return s_deviceProtocolDisplayOrder.FindIndex(element => element == protocolType);
        }

        /// <summary>
        /// Defaults have no name, ports or IP address and are created disabled, with parameter echo
        /// on for every protocol except DbSoundscape. Only Generic gets a CustomOscDeviceSettings,
        /// holding sixteen blank parameters; an unmapped type returns null.
        /// </summary>
        private OscDeviceSettings GenerateDefaultOscDeviceSettings(int deviceIndex, OscDeviceType protocolType)
        {            
            var displayOrder = GetDeviceProtocolDisplayOrder(protocolType);
            switch (protocolType)
            {
                case OscDeviceType.Sigma:
                    return new OscDeviceSettings(deviceIndex, displayOrder, null, new SigmaOscProtocol(), null, null, true, false, null);
                case OscDeviceType.Lisa:
                    return new OscDeviceSettings(deviceIndex, displayOrder, null, new LisaOscProtocol(), null, null, true, false, null);
                case OscDeviceType.Spacemap:
                    return new OscDeviceSettings(deviceIndex, displayOrder, null, new SpacemapOscProtocol(), null, null, true, false, null);
                case OscDeviceType.DbSoundscape:
                    return new OscDeviceSettings(deviceIndex, displayOrder, null, new DbSoundscapeOscProtocol(), null, null, false, false, null);                
                case OscDeviceType.Generic:
                    return new CustomOscDeviceSettings(deviceIndex, displayOrder, null, new GenericOscProtocol(), null, null, true, false, null, GetDefaultGenericDeviceParameterData());
                default:
                    return null;
            }
        }

        private void DeviceIpSettingsChangedHandler(object sender, EventArgs args)
        {
            HandleDeviceIpSettingsChanged();
        }

        /// <summary>
        /// Projects every device to an OscDeviceIpSettings snapshot under the lock, then sends the
        /// snapshot after the lock is released.
        /// </summary>
        private void HandleDeviceIpSettingsChanged()
        {
            List<OscDeviceIpSettings> deviceIpSettings;
            lock (m_oscDeviceSettings)
            {
                // Null ports become empty strings, and the result is sorted by display index, so
                // with defaults the order is Sigma, Lisa, Spacemap, DbSoundscape, Generic.
                deviceIpSettings = m_oscDeviceSettings
                    .Select(
                        n => new OscDeviceIpSettings(
                            n.DeviceIndex, 
                            n.DeviceDisplayIndex,
                            n.Name,
                            n.DeviceType,
                            n.IpAddress,
                            n.IncomingPort.HasValue ? n.IncomingPort.ToString() : string.Empty,
                            n.HostRxPort.HasValue ? n.HostRxPort.ToString() : string.Empty,
                            n.Enabled)
                    ).OrderBy(n => n.DeviceDisplayIndex)
                    .ToList();


            }

            m_devicesIpSettingsFunction.SendToDisplays(new OscDevicesIpSettingsValueEventArgs(deviceIpSettings));
        }

        private void DeviceParameterSettingsChanged(object sender, EventArgs args)
        {
            ParameterDataChanged = true;
        }

        /// <summary>
        /// Rebuilds all devices from saved data, or from defaults when data is null, and in both
        /// cases ends by sending the new IP settings to displays. Existing devices are torn down
        /// and removed before any replacement is created.
        /// </summary>
        public void BuildOscDevicesSettingsFromData(OscDevicesData data)
        {
            lock (m_protocolDeviceAdded)
            {
                m_protocolDeviceAdded.Clear();
            }

            lock (m_oscDeviceSettings)
            {
                foreach (var deviceSettings in m_oscDeviceSettings)
                {
                    deviceSettings.TearDown();
                }

                m_oscDeviceSettings.Clear();
            }

            // Null data means nothing was saved, so every mapped protocol gets its default device.
            if (data == null)
            {
                BuildDefaultDevices();
                HandleDeviceIpSettingsChanged();
            }
            else
            {
                // Saved data must hold at least one device; these asserts check that before the
                // loop.
                PriroraAssert.Assert(data.OscDevices != null, "data.OscDevices is null");
                PriroraAssert.Assert(data.OscDevices.Any(), "Data contains no OSC devices");

                var gridDevices = new List<OscDeviceSettings>();
                foreach (var deviceData in data.OscDevices)
                {
                    var deviceIndex = deviceData.DeviceIndex;

                    // The protocol instance comes from the saved index alone; the saved DeviceType
                    // is used only for the display order.
                    var protocol = GetOscProtocolFromDeviceIndex(deviceIndex);

                    if (protocol != null)
                    {
                        lock (m_protocolDeviceAdded)
                        {
                            m_protocolDeviceAdded.Add(protocol.DeviceType);
                        }

                        var deviceDisplayOrder = GetDeviceProtocolDisplayOrder(deviceData.DeviceType);

                        // Protocols that allow custom addresses keep their saved parameter data in
                        // a CustomOscDeviceSettings; the others get plain settings.
                        if (protocol.CustomAddressesAllowed)
                        {
                            gridDevices.Add(new CustomOscDeviceSettings(
                                deviceIndex,
                                deviceDisplayOrder,
                                deviceData.Name,
                                protocol,
                                deviceData.IncomingPort,
                                deviceData.HostRxPort,
                                deviceData.EchoParametersToDevice,
                                deviceData.DeviceEnabled,
                                deviceData.IpAddress,
                                deviceData.ParameterData));
                        }
                        else
                        {
                            gridDevices.Add(new OscDeviceSettings(
                                deviceIndex,
                                deviceDisplayOrder,
                                deviceData.Name,
                                protocol,
                                deviceData.IncomingPort,
                                deviceData.HostRxPort,
                                deviceData.EchoParametersToDevice,
                                deviceData.DeviceEnabled,
                                deviceData.IpAddress));
                        }
                    }
                }

                // A mapped protocol absent from the saved data gets a default device here, so
                // every mapped protocol ends up with at least one device, even after partial data.
                foreach (var protocolTypeToDeviceIndex in s_deviceIndexOscProtocolMapping)
                {
                    var protocolType = protocolTypeToDeviceIndex.Value;
                    var deviceIndex = protocolTypeToDeviceIndex.Key;

                    lock (m_protocolDeviceAdded)
                    {
                        if (!m_protocolDeviceAdded.Contains(protocolType))
                        {
                            gridDevices.Add(GenerateDefaultOscDeviceSettings(deviceIndex, protocolType));
                            m_protocolDeviceAdded.Add(protocolType);
                        }
                    }
                }

                lock (m_oscDeviceSettings)
                {
                    // Nothing should have refilled the list since it was cleared at the start of
                    // this method.
                    PriroraAssert.Assert(!m_oscDeviceSettings.Any(), "m_oscDeviceSettings should have already been cleared.");
                    m_oscDeviceSettings.AddRange(gridDevices);
                }

                // These subscriptions also cover the defaults filled in above, because those were
                // added to gridDevices before this loop.
                foreach (var deviceSetting in gridDevices)
                {
                    deviceSetting.NameChanged += DeviceIpSettingsChangedHandler;
                    deviceSetting.IpAddressChanged += DeviceIpSettingsChangedHandler;
                    deviceSetting.IncomingPortChanged += DeviceIpSettingsChangedHandler;
                    deviceSetting.HostRxPortChanged += DeviceIpSettingsChangedHandler;
                    deviceSetting.DeviceEnabledChanged += DeviceIpSettingsChangedHandler;

                    if (deviceSetting is CustomOscDeviceSettings customDeviceSetting)
                    {
                        customDeviceSetting.ParameterDataChanged += DeviceParameterSettingsChanged;
                    }

                    // registerDeviceForMessageHandling is true here, unlike the default path, so restored
                    // devices listen whether or not they are enabled.
                    deviceSetting.TryBuildDevice(registerDeviceForMessageHandling: true);
                }

                HandleDeviceIpSettingsChanged();
            }
        }

        /// <summary>
        /// Builds sixteen blank generic parameters. Entries 0 to 7 are Real and entries 8 to 15 are
        /// ToggleSwitch, and each half is numbered 0 to 7 in the last argument, so result[10] is a
        /// ToggleSwitch numbered 2.
        /// </summary>
        private static OscDeviceParameterData[] GetDefaultGenericDeviceParameterData()
        {
            var result = new OscDeviceParameterData[16];
            for (int i = 0; i < 8; i++)
            {
                result[i] = new OscDeviceParameterData(string.Empty, string.Empty, ParameterType.Real, OscDataType.FloatData, LedColourType.NotSet, 0, 0, i);
            }
            for (int i = 0; i < 8; i++)
            {
                result[i + 8] = new OscDeviceParameterData(string.Empty, string.Empty, ParameterType.ToggleSwitch, OscDataType.FloatData, LedColourType.NotSet, 0, 0, i);
            }
            return result;
        }

        /// <summary>
        /// Collects every device's data in list order, reading the list under the lock, and wraps
        /// the results in a new OscDevicesData.
        /// </summary>
        public OscDevicesData GetDevicesSettings()
        {
            var oscDeviceList = new List<OscDeviceData>();
            lock (m_oscDeviceSettings)
            {
                foreach (var deviceSettings in m_oscDeviceSettings)
                {
                    oscDeviceList.Add(deviceSettings.GetOscDeviceData());
                }
            }

            return new OscDevicesData(oscDeviceList.ToArray());
        }

        /// <summary>
        /// Works like GetDevicesSettings but keeps only devices of one protocol; the array is empty
        /// when none match.
        /// </summary>
        public OscDevicesData GetSettingsOfDeviceType(OscDeviceType deviceType)
        {
            lock (m_oscDeviceSettings)
            {
                var deviceData = m_oscDeviceSettings.Where(settings => settings.DeviceType == deviceType)
                    .Select(settings => settings.GetOscDeviceData())
                    .ToArray();

                return new OscDevicesData(deviceData);
            }
        }

        /// <summary>
        /// Maps a saved index to a new protocol instance. An index not in the map throws
        /// KeyNotFoundException from the dictionary lookup, before the switch is reached.
        /// </summary>
        private IOscProtocol GetOscProtocolFromDeviceIndex(int deviceIndex)
        {
            var deviceType = s_deviceIndexOscProtocolMapping[deviceIndex];
            switch (deviceType)
            {
                case OscDeviceType.Generic:
                    return new GenericOscProtocol();
                case OscDeviceType.DbSoundscape:
                    return new DbSoundscapeOscProtocol();
                case OscDeviceType.Lisa:
                    return new LisaOscProtocol();
                case OscDeviceType.Sigma:
                    return new SigmaOscProtocol();
                case OscDeviceType.Spacemap:
                    return new SpacemapOscProtocol();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Takes the one-based protocol index, not a list position. An unmapped index fails an
        /// assert and returns None. If zero devices, or more than one, use that protocol, it traces
        /// an error and returns None; otherwise it returns the found type.
        /// </summary>
        public OscDeviceType GetTypeOfDeviceAtIndex(int oneBasedIndex)
        {
            lock (m_oscDeviceSettings)
            {
                if (!s_deviceIndexOscProtocolMapping.TryGetValue(oneBasedIndex, out var oscProtocol))
                {
                    PriroraAssert.Fail("Invalid index.");
                    return OscDeviceType.None;
                }

                var oscDevice = m_oscDeviceSettings.Where(deviceSetting => deviceSetting.DeviceType == oscProtocol).ToList();
                if (oscDevice.Count == 0)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, $"No device using {oscProtocol} is available.");
                    return OscDeviceType.None;
                }
                if (oscDevice.Count > 1)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, $"Currently only one device per protocol is supported.");
                    return OscDeviceType.None;
                }

                return oscDevice[0].DeviceType;
            }
        }

        public IPAddress LocalIpAddress { get; private set; }

        /// <summary>
        /// deviceIndex here is a zero-based position in m_oscDeviceSettings. The type is read under
        /// the lock, and the event is raised after the lock is released.
        /// </summary>
        public void HandleDeviceTypeChanged(int deviceIndex)
        {
            OscDeviceType deviceType;
            lock (m_oscDeviceSettings)
            {
                deviceType = m_oscDeviceSettings[deviceIndex].DeviceType;
            }

            DeviceTypeChanged?.Invoke(this, new OscDeviceTypeEventArgs(deviceIndex, deviceType));
        }

        /// <summary>
        /// Traces an unparsable address and returns without changing anything. Otherwise it stores
        /// the address in LocalIpAddress and passes it to each device in the list.
        /// </summary>
        public void UpdateLocalIp(string newAddress)
        {
            if (!IPAddress.TryParse(newAddress, out var address))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Invalid IP address string: {0}", newAddress);
                return;
            }

            LocalIpAddress = address;

            IEnumerable<OscDeviceSettings> deviceSettings;
            lock (m_oscDeviceSettings)
            {
                deviceSettings = m_oscDeviceSettings;
            }
                    
            foreach (var deviceSetting in deviceSettings)
            {
                deviceSetting.UpdateLocalIpAddress(address);
            }
        }
    }
}
