/*
 * De-esser compression modes; BroadBand is the zero default.
 */
namespace PRIRORA.NetworkTypes {
    public enum DeEsserCompressionMode {
        BroadBand = 0,
        BandSplit = 1,
    }
}
