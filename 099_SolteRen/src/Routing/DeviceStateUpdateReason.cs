/*
 * A single update reason, DapiStateChange, which is therefore also the default value.
 */
namespace SolteRen.Routing
{
    public enum DeviceStateUpdateReason
    {
        DapiStateChange
    }
}
