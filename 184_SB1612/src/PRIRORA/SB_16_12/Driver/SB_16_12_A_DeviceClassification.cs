using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.SB_16_12.Driver
{
    /// <summary>
    /// Device classification of the SB 16.12 (A) stage box. No file of this version gives its model
    /// ids, so browsing matches it to no device; it is not generic either, so it never stands in for
    /// unknown devices. Offline and forced devices of this classification are built as usual.
    /// </summary>
    public sealed class SB_16_12_A_DeviceClassification : PriroraDeviceClassification
    {
        public SB_16_12_A_DeviceClassification()
            : base(Constants.BrooklynA_Title)
        {
        }

        public override string DefaultName => Constants.BrooklynA_DefaultName;

        public override bool IsGeneric => false;
    }
}
