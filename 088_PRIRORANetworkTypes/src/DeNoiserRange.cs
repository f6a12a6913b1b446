/*
 * De-noiser ranges: Full at zero, then Low through High at 1 to 5.
 */
namespace PRIRORA.NetworkTypes {
    public enum DeNoiserRange {
        Full = 0,
        Low = 1,
        LowMid = 2,
        Mid = 3,
        MidHigh = 4,
        High = 5,
    }
}
