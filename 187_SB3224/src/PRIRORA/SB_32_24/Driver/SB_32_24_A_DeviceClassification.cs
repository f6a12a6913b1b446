using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.SB_32_24.Driver
{
    /// <summary>
    /// Device classification of the SB 32.24 (A) stage box. No file of this version gives its model
    /// ids, so browsing matches it to no device; it is not generic either, so it never stands in for
    /// unknown devices. Offline and forced devices of this classification are built as usual.
    /// </summary>
    public sealed class SB_32_24_A_DeviceClassification : PriroraDeviceClassification
    {
        public SB_32_24_A_DeviceClassification()
            : base(Constants.BrooklynA_Title)
        {
        }

        public override string DefaultName => Constants.BrooklynA_DefaultName;

        public override bool IsGeneric => false;
    }
}
