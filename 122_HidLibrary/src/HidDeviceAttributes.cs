namespace HidLibrary
{
    /// <summary>
    /// The USB vendor and product ids of a HID device, as numbers and as hex text ("0x0EEF").
    /// </summary>
    public class HidDeviceAttributes
    {
        public HidDeviceAttributes(int vendorId, int productId)
        {
            VendorId = vendorId;
            ProductId = productId;
        }

        public int VendorId { get; private set; }

        public int ProductId { get; private set; }

        public string VendorHexId => "0x" + VendorId.ToString("X4");

        public string ProductHexId => "0x" + ProductId.ToString("X4");
    }
}
