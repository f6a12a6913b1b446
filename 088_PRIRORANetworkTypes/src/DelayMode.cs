/*
 * Units a delay is expressed in; samples are the zero default.
 */
namespace PRIRORA.NetworkTypes {
    public enum DelayMode {
        DelayInSamples = 0,
        DelayInSeconds = 1,
        DelayInMilliseconds = 2,
        DelayInDistance = 3,
        DelayInSmallDistance = 4,
        DelayInFrames = 5,
    }
}
