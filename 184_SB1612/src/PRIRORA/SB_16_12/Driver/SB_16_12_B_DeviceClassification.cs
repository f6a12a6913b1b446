using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.SB_16_12.Driver
{
    /// <summary>
    /// Device classification of the SB 16.12 B stage box. No file of this version gives its model
    /// ids, so browsing matches it to no device; it is not generic either, so it never stands in for
    /// unknown devices. Offline and forced devices of this classification are built as usual.
    /// </summary>
    public sealed class SB_16_12_B_DeviceClassification : PriroraDeviceClassification
    {
        public SB_16_12_B_DeviceClassification()
            : base(Constants.BrooklynB_Title)
        {
        }

        public override string DefaultName => Constants.BrooklynB_DefaultName;

        public override bool IsGeneric => false;
    }
}
