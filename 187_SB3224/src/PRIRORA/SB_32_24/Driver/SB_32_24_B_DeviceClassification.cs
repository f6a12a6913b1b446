using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.SB_32_24.Driver
{
    /// <summary>
    /// Device classification of the SB 32.24 B stage box. No file of this version gives its model
    /// ids, so browsing matches it to no device; it is not generic either, so it never stands in for
    /// unknown devices. Offline and forced devices of this classification are built as usual.
    /// </summary>
    public sealed class SB_32_24_B_DeviceClassification : PriroraDeviceClassification
    {
        public SB_32_24_B_DeviceClassification()
            : base(Constants.BrooklynB_Title)
        {
        }

        public override string DefaultName => Constants.BrooklynB_DefaultName;

        public override bool IsGeneric => false;
    }
}
