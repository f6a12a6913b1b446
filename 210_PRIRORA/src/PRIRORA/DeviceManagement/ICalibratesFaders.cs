/*
 * Starts fader calibration, reports touch calibration done and tile disconnect, exposes
 * calibration mode.
 */
namespace PRIRORA.DeviceManagement
{
    public interface ICalibratesFaders
    {
        void CalibrateFaders(bool longInitialPause = false);
        void TouchCalibrationComplete();
        void HandleTileDisconnect();
        bool InFaderCalibrationMode { get; }
    }
}
