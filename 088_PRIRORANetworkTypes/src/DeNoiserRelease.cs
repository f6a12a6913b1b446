/*
 * De-noiser release speeds; Slow is the zero default, like DeNoiserAttack.
 */
namespace PRIRORA.NetworkTypes {
    public enum DeNoiserRelease {
        Slow = 0,
        Fast = 1,
    }
}
