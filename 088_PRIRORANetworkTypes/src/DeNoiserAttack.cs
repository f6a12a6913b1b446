/*
 * De-noiser attack speeds, explicitly int-backed, which matches the default.
 */
namespace PRIRORA.NetworkTypes {
    public enum DeNoiserAttack : int {
        Slow = 0,
        Fast = 1,
    }
}
