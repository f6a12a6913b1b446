// Stand-in for Linearstar.Windows.RawInput's device registration: RawInputDevice.RegisterDevice,
// HidUsageAndPage and RawInputDeviceFlags, over user32's RegisterRawInputDevices. Windows then sends
// the target window WM_INPUT for the registered devices; elsewhere (Mono on Linux) user32 is not
// there and the call throws DllNotFoundException.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Linearstar.Windows.RawInput
{
    /// <summary>A HID top-level collection: its usage page and usage.</summary>
    public struct HidUsageAndPage
    {
        public HidUsageAndPage(ushort usagePage, ushort usage)
        {
            UsagePage = usagePage;
            Usage = usage;
        }

        public ushort UsagePage { get; }

        public ushort Usage { get; }

        /// <summary>Digitizer page (0x0D), touch screen usage (0x04).</summary>
        public static readonly HidUsageAndPage TouchScreen = new HidUsageAndPage(0x0D, 0x04);
    }

    /// <summary>The RIDEV_ flags of a raw input registration.</summary>
    [Flags]
    public enum RawInputDeviceFlags
    {
        None = 0,
        /// <summary>Input reaches the target window also when it is not in the foreground.</summary>
        InputSink = 0x00000100,
        /// <summary>The target window is told when a device arrives or goes.</summary>
        DevNotify = 0x00002000,
    }

    public static class RawInputDevice
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RawInputDeviceRegistration
        {
            public ushort UsagePage;
            public ushort Usage;
            public RawInputDeviceFlags Flags;
            public IntPtr HwndTarget;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterRawInputDevices(RawInputDeviceRegistration[] devices, uint count, uint size);

        /// <summary>Registers the window for the raw input of the devices of that usage.</summary>
        public static void RegisterDevice(HidUsageAndPage usageAndPage, RawInputDeviceFlags flags, IntPtr hWndTarget)
        {
            var registration = new[]
            {
                new RawInputDeviceRegistration { UsagePage = usageAndPage.UsagePage, Usage = usageAndPage.Usage, Flags = flags, HwndTarget = hWndTarget }
            };
            if (!RegisterRawInputDevices(registration, 1, (uint)Marshal.SizeOf(typeof(RawInputDeviceRegistration))))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
