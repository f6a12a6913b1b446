using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using PRIRORA.Severity;
using static PRIRORA.ScreenConfigurationLib.Win32API;

namespace PRIRORA.ScreenConfigurationLib
{
    /// <summary>
    /// What the programs do to the screens: brightness and power over the monitor's VCP
    /// controls, the desktop topology (clone, extend, screen order) and window placement.
    /// </summary>
    public static class ScreenUtils
    {
        /// <summary>
        /// MCCS VCP codes: luminance, and the power mode (its values are those of
        /// <see cref="PowerState"/>).
        /// </summary>
        private const int VcpBrightness = 0x10;
        private const int VcpPowerMode = 0xD6;

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ScreenUtils", SourceLevels.Warning);

        public static bool GetScreenBrightnessLimitAndValue(string deviceName, uint deviceIndex, out uint value, out uint limit)
        {
            return Win32Calls.GetVCPParameter(deviceName, deviceIndex, VcpBrightness, out value, out limit);
        }

        public static bool SetScreenBrightness(string deviceName, uint deviceIndex, uint brightness)
        {
            return Win32Calls.SetVCPParameter(deviceName, deviceIndex, VcpBrightness, brightness);
        }

        public static bool SetScreenPower(string deviceName, uint deviceIndex, PowerState powerState)
        {
            return Win32Calls.SetVCPParameter(deviceName, deviceIndex, VcpPowerMode, (uint)powerState);
        }

        /// <summary>
        /// Shows the same desktop on every screen.
        /// </summary>
        public static bool CloneScreens()
        {
            return SetTopology(SDC_TOPOLOGY_CLONE);
        }

        /// <summary>
        /// Gives each screen its own part of the desktop.
        /// </summary>
        public static bool ExtendScreens()
        {
            return SetTopology(SDC_TOPOLOGY_EXTEND);
        }

        /// <summary>
        /// Places the screens side by side on the desktop, left to right in the given order, top
        /// edges level.
        /// </summary>
        public static bool SetScreenPositionsInOrder(ScreenSettings[] screens)
        {
            uint pathCount;
            uint modeCount;
            int error = GetDisplayConfigBufferSizes(QDC_ONLY_ACTIVE_PATHS, out pathCount, out modeCount);
            if (error != ERROR_SUCCESS)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SetScreenPositionsInOrder: GetDisplayConfigBufferSizes error code {0}", error);
                return false;
            }
            var paths = new DisplayConfigPathInfo[pathCount];
            var modes = new DisplayConfigModeInfo[modeCount];
            error = QueryDisplayConfig(QDC_ONLY_ACTIVE_PATHS, ref pathCount, paths, ref modeCount, modes, IntPtr.Zero);
            if (error != ERROR_SUCCESS)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SetScreenPositionsInOrder: QueryDisplayConfig error code {0}", error);
                return false;
            }

            int x = 0;
            foreach (var screen in screens)
            {
                for (int i = 0; i < pathCount; i++)
                {
                    uint sourceIndex = paths[i].sourceInfo.modeInfoIdx;
                    if (sourceIndex >= modeCount || modes[sourceIndex].infoType != DisplayConfigModeInfoType.Source)
                    {
                        continue;
                    }
                    if (Win32Calls.GetSourceDeviceName(paths[i].sourceInfo.adapterId, paths[i].sourceInfo.id).viewGdiDeviceName != screen.DeviceName)
                    {
                        continue;
                    }
                    modes[sourceIndex].sourceMode.position.x = x;
                    modes[sourceIndex].sourceMode.position.y = 0;
                    x += (int)modes[sourceIndex].sourceMode.width;
                    break;
                }
            }

            error = SetDisplayConfig(pathCount, paths, modeCount, modes, SDC_APPLY | SDC_USE_SUPPLIED_DISPLAY_CONFIG | SDC_SAVE_TO_DATABASE | SDC_ALLOW_CHANGES);
            if (error != ERROR_SUCCESS)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SetScreenPositionsInOrder: SetDisplayConfig error code {0}", error);
                return false;
            }
            s_trace.TraceEvent(TraceEventType.Information, 0, "Screens placed in order {0}", string.Join(", ", screens.Select(s => s.Name)));
            return true;
        }

        /// <summary>
        /// Rewrites the window position a WM_WINDOWPOSCHANGING message carries (lParam) so that
        /// the window covers exactly <paramref name="bounds"/>.
        /// </summary>
        public static void EnforceWindowPosition(Rectangle bounds, IntPtr lParam)
        {
            var position = (WindowPos)Marshal.PtrToStructure(lParam, typeof(WindowPos));
            position.x = bounds.X;
            position.y = bounds.Y;
            position.cx = bounds.Width;
            position.cy = bounds.Height;
            Marshal.StructureToPtr(position, lParam, false);
        }

        /// <summary>
        /// The outer width of a sizable window whose client area is <paramref name="width"/> wide.
        /// </summary>
        public static int GetWidthWithBorders(int width)
        {
            return width + 2 * GetSystemMetrics(SM_CXSIZEFRAME);
        }

        /// <summary>
        /// The outer height of a sizable, captioned window whose client area is
        /// <paramref name="height"/> high.
        /// </summary>
        public static int GetHeightWithBorders(int height)
        {
            return height + 2 * GetSystemMetrics(SM_CYSIZEFRAME) + GetSystemMetrics(SM_CYCAPTION);
        }

        private static bool SetTopology(uint topology)
        {
            int error = SetDisplayConfig(0, null, 0, null, SDC_APPLY | topology);
            if (error != ERROR_SUCCESS)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "SetDisplayConfig topology {0} error code {1}", topology, error);
                return false;
            }
            return true;
        }
    }
}
