/*
 * Digital audio protocols; zero means no protocol, then Adat and Spdif.
 */
namespace PRIRORA.NetworkTypes {
    public enum DigitalAudioProtocol {
        NoDigitalAudioProtocol = 0,
        Adat = 1,
        Spdif = 2,
    }
}
