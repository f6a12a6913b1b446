/*
 * Device types with explicit hex values; 0x03 is unassigned, so Twin (0x02) is followed directly
 * by HCExternal (0x04).
 */
namespace PRIRORA.NetworkTypes.IODevice
{
    public enum BlacklightDeviceType
    {
        None       = 0x00,
        Single      = 0x01,
        Twin       = 0x02,
        HCExternal  = 0x04,
        HCInternal  = 0x05,
        HcSrcExternal = 0x06,
        HcSrcInternal = 0x07,
        BlacklightBridge = 0x08,
        XLightBridge = 0x09,
        BlacklightConcentrator = 0x0A,
        XLightConcentrator = 0x0B
    }
}
