using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// The tile calibration state that the tile manager follows: the front panel's
    /// "TileCalibrationState" switch, whose LED puts the tiles in and out of calibration.
    /// </summary>
    public static class TileCalibratorStateMsgs
    {
        public static readonly FunctionId FunctionToAssignTo =
            new NetworkFunctionId("TileCalibrationState", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
    }
}
