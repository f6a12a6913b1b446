/*
 * Three levels, Normal, Warning and Error, with implicit values 0 to 2.
 */
namespace PRIRORA.RalneRen.Platform.HardwareMonitorLib
{
    public enum NotificationSeverity
    {
        Normal,
        Warning,
        Error
    }
}
