/*
 * Automation modes; Read is 1 here but 2 in DawAutoStatus.
 */
namespace PRIRORA.NetworkTypes {
    public enum DawAutoMode {
        None = 0,
        Read = 1,
        Write = 2,
        Trim = 3,
        Latch = 4,
        Touch = 5,
    }
}
