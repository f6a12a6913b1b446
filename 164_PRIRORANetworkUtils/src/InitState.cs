/*
 * Four states: not detected, initialising, initialised, or initialisation failed.
 */
namespace PRIRORA.NetworkUtils {
  public enum InitState {
    HardwareNotDetected,
    DetectedAndInitialising,
    InitialisedOk,
    InitialisationFailed
  }
}
