/*
 * De-esser filter types; BandPass is the zero default value.
 */
namespace PRIRORA.NetworkTypes {
    public enum DeEsserFilterType {
        BandPass = 0,
        HighPass = 1,
    }
}
