/*
 * Three operation kinds, Min, Max and Mean, with implicit values 0 to 2.
 */
namespace PRIRORA.RalneRen.Platform.HardwareMonitorLib
{
    public enum FrameOperation
    {
        Min,
        Max,
        Mean
    }
}
