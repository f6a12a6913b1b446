using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using static PRIRORA.ScreenConfigurationLib.Win32API;

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// The screens of this machine: the screens the screen configuration file names (which screen
    /// id sits on which connector, with its touch, brightness and power settings) joined to the
    /// displays Windows has attached now. The last one constructed is <see cref="Instance"/>.
    /// </summary>
    public class ScreenConfiguration
    {
        /// <summary>
        /// The screen configuration file.
        /// </summary>
        [XmlRoot("ScreenConfiguration")]
        public class ScreenConfigurationFile
        {
            [XmlArray("Screens")]
            public ScreenSettings[] Screens { get; set; }

            [XmlArray("Digitizers")]
            public DigitizerSettings[] Digitizers { get; set; }
        }

        /// <summary>
        /// Touch contact ids of one screen's panel fit in a byte; each present screen gets its own
        /// range.
        /// </summary>
        private const int TouchIdsPerScreen = 256;

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ScreenConfiguration", SourceLevels.Warning);

        private readonly object m_lock = new object();
        private ScreenSettings[] m_configured = new ScreenSettings[0];
        private DigitizerSettings[] m_digitizers = new DigitizerSettings[0];
        private List<ScreenSettings> m_present = new List<ScreenSettings>();
        private readonly Dictionary<string, ScreenSettings> m_unconfigured = new Dictionary<string, ScreenSettings>();

        public static ScreenConfiguration Instance { get; private set; }

        /// <summary>
        /// Raised for each screen that appears, goes or moves (position, size or rotation).
        /// </summary>
        public event ScreenChangedDelegate OnScreenChanged;

        public ScreenConfiguration() : this(null)
        {
        }

        /// <summary>
        /// Reads the screens from <paramref name="fileName"/> (relative to the executable's
        /// folder; null for none) and finds the attached displays.
        /// </summary>
        public ScreenConfiguration(string fileName)
        {
            Instance = this;
            SystemEvents.DisplaySettingsChanged += (sender, args) => Refresh();
            if (fileName != null)
            {
                ReadConfigurationFile(fileName);
            }
            Refresh();
        }

        /// <summary>
        /// Replaces the configured screens and digitizers with those of the file, then joins them
        /// to the attached displays again. A missing or unreadable file leaves the configuration
        /// as it was.
        /// </summary>
        public void LoadScreenConfigurationXml(string fileName)
        {
            ReadConfigurationFile(fileName);
            Refresh();
        }

        private void ReadConfigurationFile(string fileName)
        {
            string path = Path.IsPathRooted(fileName) ? fileName : Path.Combine(ProcessUtil.ExecutableDirectory, fileName);
            if (!File.Exists(path))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Screen configuration file {0} not found", path);
                return;
            }

            ScreenConfigurationFile file;
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    file = (ScreenConfigurationFile)new XmlSerializer(typeof(ScreenConfigurationFile)).Deserialize(stream);
                }
            }
            catch (InvalidOperationException e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Screen configuration file {0} could not be read: {1}", path, e.InnerException?.Message ?? e.Message);
                return;
            }

            lock (m_lock)
            {
                m_configured = file.Screens ?? new ScreenSettings[0];
                m_digitizers = file.Digitizers ?? new DigitizerSettings[0];
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, "Screen configuration {0}: {1} screens", path, m_configured.Length);
            foreach (var screen in m_configured)
            {
                screen.TraceConfigurationSettings(s_trace);
            }
        }

        /// <summary>
        /// The screens attached now, in Windows' path order.
        /// </summary>
        public List<ScreenSettings> GetScreens()
        {
            lock (m_lock)
            {
                return new List<ScreenSettings>(m_present);
            }
        }

        public int GetScreenCount()
        {
            lock (m_lock)
            {
                return m_present.Count;
            }
        }

        /// <summary>
        /// The attached screen with this device id, or null when none is attached now.
        /// </summary>
        public ScreenSettings GetScreenByDeviceId(string deviceId)
        {
            lock (m_lock)
            {
                return m_present.FirstOrDefault(screen => screen.DeviceId == deviceId);
            }
        }

        /// <summary>
        /// Whether a screen with this id is attached now.
        /// </summary>
        public bool HasScreenType(ScreenID id)
        {
            lock (m_lock)
            {
                return m_present.Any(screen => screen.Id == id);
            }
        }

        /// <summary>
        /// Where the attached screen with this id is on the desktop; empty when it is not attached.
        /// </summary>
        public Rectangle GetBoundsForScreenId(ScreenID id)
        {
            lock (m_lock)
            {
                var screen = m_present.FirstOrDefault(s => s.Id == id);
                return screen != null ? screen.Bounds : Rectangle.Empty;
            }
        }

        /// <summary>
        /// The digitizers the file lists for this screen id; null when it lists none.
        /// </summary>
        public DigitizerSettings[] GetDigitizerSettingsForScreenId(ScreenID id)
        {
            lock (m_lock)
            {
                var digitizers = m_digitizers.Where(d => d.Id == id).ToArray();
                return digitizers.Length > 0 ? digitizers : null;
            }
        }

        /// <summary>
        /// Turns each configured screen to its desired rotation, sets it to its native resolution
        /// (unless it skips that) and puts the primary screen at the desktop's origin, then reads
        /// the displays again.
        /// </summary>
        public void EnsureScreenLayoutIsCorrect()
        {
            try
            {
                DisplayConfigPathInfo[] paths;
                DisplayConfigModeInfo[] modes;
                if (!QueryActiveDisplays(out paths, out modes))
                {
                    return;
                }

                bool changed = false;
                var used = new HashSet<ScreenSettings>();
                PointL? primaryPosition = null;
                for (int i = 0; i < paths.Length; i++)
                {
                    ScreenSettings detected = ReadDisplay(paths[i], modes, i);
                    ScreenSettings configured;
                    lock (m_lock)
                    {
                        configured = m_configured.FirstOrDefault(c => !used.Contains(c) && Matches(c, detected));
                    }
                    if (configured == null)
                    {
                        continue;
                    }
                    used.Add(configured);

                    uint sourceIndex = paths[i].sourceInfo.modeInfoIdx;
                    bool hasSourceMode = sourceIndex < modes.Length && modes[sourceIndex].infoType == DisplayConfigModeInfoType.Source;

                    if (configured.DesiredRotation != 0 && configured.DesiredRotation != detected.Rotation)
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0, "Rotating screen {0} from {1} to {2}", configured.Name, detected.Rotation, configured.DesiredRotation);
                        paths[i].targetInfo.rotation = configured.DesiredRotation;
                        changed = true;
                    }

                    if (hasSourceMode && !configured.SkipForceNativeResolution && detected.NativeWidth != 0 && detected.NativeHeight != 0)
                    {
                        // The source mode is the desktop's size, the preferred mode the panel's:
                        // a portrait screen swaps them.
                        bool portrait = IsPortrait(paths[i].targetInfo.rotation);
                        uint width = portrait ? detected.NativeHeight : detected.NativeWidth;
                        uint height = portrait ? detected.NativeWidth : detected.NativeHeight;
                        if (modes[sourceIndex].sourceMode.width != width || modes[sourceIndex].sourceMode.height != height)
                        {
                            s_trace.TraceEvent(TraceEventType.Information, 0, "Setting screen {0} to {1}x{2}", configured.Name, width, height);
                            modes[sourceIndex].sourceMode.width = width;
                            modes[sourceIndex].sourceMode.height = height;
                            changed = true;
                        }
                    }

                    if (hasSourceMode && configured.Primary)
                    {
                        primaryPosition = modes[sourceIndex].sourceMode.position;
                    }
                }

                if (primaryPosition.HasValue && (primaryPosition.Value.x != 0 || primaryPosition.Value.y != 0))
                {
                    for (int m = 0; m < modes.Length; m++)
                    {
                        if (modes[m].infoType == DisplayConfigModeInfoType.Source)
                        {
                            modes[m].sourceMode.position.x -= primaryPosition.Value.x;
                            modes[m].sourceMode.position.y -= primaryPosition.Value.y;
                        }
                    }
                    changed = true;
                }

                if (changed)
                {
                    int error = SetDisplayConfig((uint)paths.Length, paths, (uint)modes.Length, modes,
                                                 SDC_APPLY | SDC_USE_SUPPLIED_DISPLAY_CONFIG | SDC_SAVE_TO_DATABASE | SDC_ALLOW_CHANGES);
                    if (error != ERROR_SUCCESS)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "EnsureScreenLayoutIsCorrect: SetDisplayConfig error code {0}", error);
                    }
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "EnsureScreenLayoutIsCorrect: display configuration is not available: {0}", e.Message);
            }

            Refresh();
        }

        /// <summary>
        /// Reads the attached displays, joins them to the configured screens and raises
        /// <see cref="OnScreenChanged"/> for each screen that came, went or moved.
        /// </summary>
        private void Refresh()
        {
            List<ScreenSettings> detected = DetectDisplays();
            var changes = new List<KeyValuePair<ScreenSettings, ScreenOperation>>();

            lock (m_lock)
            {
                var present = new List<ScreenSettings>();
                foreach (var display in detected)
                {
                    ScreenSettings screen = m_configured.FirstOrDefault(c => !present.Contains(c) && Matches(c, display));
                    if (screen == null)
                    {
                        // A display the file does not name is still a screen, with no id.
                        string key = display.DeviceName ?? string.Empty;
                        if (!m_unconfigured.TryGetValue(key, out screen))
                        {
                            screen = new ScreenSettings { Name = display.DeviceString };
                            m_unconfigured[key] = screen;
                        }
                    }

                    if (!m_present.Contains(screen))
                    {
                        changes.Add(new KeyValuePair<ScreenSettings, ScreenOperation>(screen, ScreenOperation.Add));
                    }
                    else if (screen.IsDifferent(display))
                    {
                        changes.Add(new KeyValuePair<ScreenSettings, ScreenOperation>(screen, ScreenOperation.Change));
                    }

                    CopyDetected(display, screen);
                    screen.StartTouchId = present.Count * TouchIdsPerScreen;
                    present.Add(screen);
                }

                foreach (var gone in m_present.Where(s => !present.Contains(s)))
                {
                    changes.Add(new KeyValuePair<ScreenSettings, ScreenOperation>(gone, ScreenOperation.Remove));
                }
                foreach (var key in m_unconfigured.Where(p => !present.Contains(p.Value)).Select(p => p.Key).ToList())
                {
                    m_unconfigured.Remove(key);
                }
                m_present = present;
            }

            foreach (var change in changes)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "Screen {0} {1}", change.Key.Name, change.Value);
                change.Key.TraceDetectedSettings(s_trace);
                OnScreenChanged?.Invoke(change.Key, change.Value);
            }
        }

        /// <summary>
        /// A configured screen is the display on its connector (type and index); where it names a
        /// monitor device or display adaptor, the display's must contain that name too.
        /// </summary>
        private static bool Matches(ScreenSettings configured, ScreenSettings display)
        {
            return configured.ConnectionType == display.ConnectionType &&
                   configured.ConnectionIndex == display.ConnectionIndex &&
                   Contains(display.DeviceId, configured.DeviceId) &&
                   Contains(display.DisplayAdaptorDevice, configured.DisplayAdaptorDevice);
        }

        private static bool Contains(string detected, string configured)
        {
            return string.IsNullOrEmpty(configured) ||
                   (detected != null && detected.IndexOf(configured, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static void CopyDetected(ScreenSettings display, ScreenSettings screen)
        {
            screen.Index = display.Index;
            screen.DeviceName = display.DeviceName;
            screen.DeviceIndex = display.DeviceIndex;
            screen.DeviceString = display.DeviceString;
            screen.Bounds = display.Bounds;
            screen.Rotation = display.Rotation;
            screen.NativeWidth = display.NativeWidth;
            screen.NativeHeight = display.NativeHeight;
            screen.ShouldRotate = screen.DesiredRotation != 0 && screen.DesiredRotation != display.Rotation;
            if (string.IsNullOrEmpty(screen.DeviceId))
            {
                screen.DeviceId = display.DeviceId;
            }
            if (string.IsNullOrEmpty(screen.DisplayAdaptorDevice))
            {
                screen.DisplayAdaptorDevice = display.DisplayAdaptorDevice;
            }
            screen.ConnectionType = display.ConnectionType;
            screen.ConnectionIndex = display.ConnectionIndex;
            screen.IsPhysicallyInternal = display.IsPhysicallyInternal;
        }

        /// <summary>
        /// The active displays, one per display configuration path; none where the display
        /// configuration calls are not available.
        /// </summary>
        private static List<ScreenSettings> DetectDisplays()
        {
            var displays = new List<ScreenSettings>();
            try
            {
                DisplayConfigPathInfo[] paths;
                DisplayConfigModeInfo[] modes;
                if (QueryActiveDisplays(out paths, out modes))
                {
                    for (int i = 0; i < paths.Length; i++)
                    {
                        displays.Add(ReadDisplay(paths[i], modes, i));
                    }
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Display configuration is not available: {0}", e.Message);
            }
            return displays;
        }

        private static bool QueryActiveDisplays(out DisplayConfigPathInfo[] paths, out DisplayConfigModeInfo[] modes)
        {
            paths = null;
            modes = null;
            uint pathCount;
            uint modeCount;
            int error = GetDisplayConfigBufferSizes(QDC_ONLY_ACTIVE_PATHS, out pathCount, out modeCount);
            if (error != ERROR_SUCCESS)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "GetDisplayConfigBufferSizes error code {0}", error);
                return false;
            }

            paths = new DisplayConfigPathInfo[pathCount];
            modes = new DisplayConfigModeInfo[modeCount];
            error = QueryDisplayConfig(QDC_ONLY_ACTIVE_PATHS, ref pathCount, paths, ref modeCount, modes, IntPtr.Zero);
            if (error != ERROR_SUCCESS)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "QueryDisplayConfig error code {0}", error);
                return false;
            }

            Array.Resize(ref paths, (int)pathCount);
            Array.Resize(ref modes, (int)modeCount);
            return true;
        }

        private static ScreenSettings ReadDisplay(DisplayConfigPathInfo path, DisplayConfigModeInfo[] modes, int index)
        {
            var source = Win32Calls.GetSourceDeviceName(path.sourceInfo.adapterId, path.sourceInfo.id);
            var target = Win32Calls.GetTargetDeviceName(path.targetInfo.adapterId, path.targetInfo.id);
            var adapter = Win32Calls.GetAdapterName(path.targetInfo.adapterId, path.targetInfo.id);
            var preferred = Win32Calls.GetTargetPreferredMode(path.targetInfo.adapterId, path.targetInfo.id);

            var display = new ScreenSettings
            {
                Index = index,
                DeviceName = source.viewGdiDeviceName,
                DeviceString = target.monitorFriendlyDeviceName,
                DeviceId = target.monitorDevicePath,
                DisplayAdaptorDevice = adapter.adapterDevicePath,
                ConnectionType = target.outputTechnology,
                ConnectionIndex = target.connectorInstance,
                IsPhysicallyInternal = target.outputTechnology == DisplayConfigVideoOutputTechnology.Internal ||
                                       target.outputTechnology == DisplayConfigVideoOutputTechnology.DisplayPortEmbedded ||
                                       target.outputTechnology == DisplayConfigVideoOutputTechnology.UDIEmbedded ||
                                       target.outputTechnology == DisplayConfigVideoOutputTechnology.LVDS,
                Rotation = path.targetInfo.rotation,
                NativeWidth = preferred.width,
                NativeHeight = preferred.height,
            };

            uint sourceIndex = path.sourceInfo.modeInfoIdx;
            if (sourceIndex < modes.Length && modes[sourceIndex].infoType == DisplayConfigModeInfoType.Source)
            {
                var mode = modes[sourceIndex].sourceMode;
                display.Bounds = new Rectangle(mode.position.x, mode.position.y, (int)mode.width, (int)mode.height);
            }
            return display;
        }

        private static bool IsPortrait(DisplayConfigRotation rotation)
        {
            return rotation == DisplayConfigRotation.Rotate180Degress || rotation == DisplayConfigRotation.Rotate180DegressFlipped;
        }
    }
}
