/*
 * Two screen kinds, Main and Overview, with implicit values 0 and 1.
 */
namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration
{
    public enum ScreenType
    {
        Main,
        Overview
    }
}
