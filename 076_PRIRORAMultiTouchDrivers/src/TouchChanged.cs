using PRIRORA.ScreenConfigurationLib;

namespace PRIRORA.MultiTouchDrivers
{
    /// <summary>
    /// A screen's touch device was found and opened (connected) or was lost or closed.
    /// </summary>
    public delegate void TouchChanged(ScreenSettings screen, bool connected);
}
