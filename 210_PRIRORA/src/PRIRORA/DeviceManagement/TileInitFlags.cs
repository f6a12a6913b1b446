/*
 * Flags enum whose one flag marks fader touch calibration as completed.
 */
using System;

namespace PRIRORA.DeviceManagement
{
    [Flags]
    public enum TileInitFlags
    {
        FaderTouchCalibrationCompleted = 0x01,
    }
}
