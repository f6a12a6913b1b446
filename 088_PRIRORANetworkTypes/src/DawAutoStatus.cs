/*
 * Automation statuses with Blank at zero, plus trim variants of read, write, latch and touch at 6
 * to 9.
 */
namespace PRIRORA.NetworkTypes {
    public enum DawAutoStatus {
        Blank = 0,
        Off = 1,
        Read = 2,
        Write = 3,
        Latch = 4,
        Touch = 5,
        TrimRead = 6,
        TrimWrite = 7,
        TrimLatch = 8,
        TrimTouch = 9,
    }
}
