/*
 * Surface connectivity modes; an unset value defaults to MainSurface.
 */
namespace PRIRORA.NetworkTypes {
    public enum ConnectivityMode {
        MainSurface = 0,
        RemoteSurface = 1,
        Internal = 2,
    }
}
