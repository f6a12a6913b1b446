namespace PRIRORA.UtilsLib.Platform
{
    /// <summary>
    /// The current state of a Windows service, as the service control manager reports it
    /// (SERVICE_STATUS.dwCurrentState in winsvc.h).
    /// </summary>
    public enum ServiceStatus : uint
    {
        SERVICE_STOPPED = 0x00000001,
        SERVICE_START_PENDING = 0x00000002,
        SERVICE_STOP_PENDING = 0x00000003,
        SERVICE_RUNNING = 0x00000004,
        SERVICE_CONTINUE_PENDING = 0x00000005,
        SERVICE_PAUSE_PENDING = 0x00000006,
        SERVICE_PAUSED = 0x00000007,
        SERVICE_NO_CHANGE = 0xFFFFFFFF,
    }
}
