/*
 * Identifies device-level parameters: the connection address and the connection status.
 */
namespace PRIRORA.VelneVio
{
    public enum DeviceParameterId
    {
        ConnectionAddress,
        ConnectionStatus
    }
}
