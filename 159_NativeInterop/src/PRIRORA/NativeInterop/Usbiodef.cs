using System;

namespace PRIRORA.NativeInterop
{
    /// <summary>
    /// USB device interface class GUIDs from usbiodef.h.
    /// </summary>
    internal static class Usbiodef
    {
        internal static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
    }
}
