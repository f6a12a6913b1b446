namespace HidLibrary
{
    /// <summary>
    /// The top-level collection of a HID device: its usage page and usage (for example 0x0D and
    /// 0x04 for a touch screen). Both are 0 when the device's report descriptor cannot be read.
    /// </summary>
    public class HidDeviceCapabilities
    {
        public HidDeviceCapabilities(short usagePage, short usage)
        {
            UsagePage = usagePage;
            Usage = usage;
        }

        public short UsagePage { get; private set; }

        public short Usage { get; private set; }
    }
}
