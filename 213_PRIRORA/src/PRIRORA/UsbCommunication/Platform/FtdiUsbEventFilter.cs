/*
 * Listens to USB events from the shared UsbEventHandler singleton and re-raises as
 * FtdiUsbEventOccurred only those whose vendor and product IDs match the fixed constants. The
 * handler is subscribed in the static constructor, on first use of the class, and Stop removes
 * that same handler.
 */
using System;
using System.Management;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.UsbCommunication.Platform
{
    public static class FtdiUsbEventFilter
    {
        public static event EventHandler FtdiUsbEventOccurred;

        private const int VID = 1027;
        private const int PID = 24577;

        static FtdiUsbEventFilter()
        {
            Singleton<UsbEventHandler>.Instance.AddUSBHandler(UsbEventHandler_USBEvent);
        }

        public static void Stop()
        {
            Singleton<UsbEventHandler>.Instance.RemoveUSBHandler(UsbEventHandler_USBEvent);
        }

        private static void UsbEventHandler_USBEvent(object sender, EventArrivedEventArgs e)
        {
            if (!IsFtdiDevice(e))
            {
                return;
            }

            OnFtdiUSBEvent(e);
        }

        private static bool IsFtdiDevice(EventArrivedEventArgs e)
        {
            Singleton<UsbEventHandler>.Instance.GetVidPid(e, out var vid, out var pid);

            return vid == FtdiUsbEventFilter.VID && pid == FtdiUsbEventFilter.PID;
        }

        private static void OnFtdiUSBEvent(EventArrivedEventArgs e)
        {
            // Raised with a null sender and the original WMI event arguments; does nothing when no
            // subscriber is attached.
            FtdiUsbEventOccurred?.Invoke(null, e);
        }
    }
}
