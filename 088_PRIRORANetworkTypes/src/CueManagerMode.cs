/*
 * Cue manager modes; an unset value defaults to Concert.
 */
namespace PRIRORA.NetworkTypes {
    public enum CueManagerMode {
        Concert = 0,
        Theatre = 1,
        Hybrid = 2,
    }
}
