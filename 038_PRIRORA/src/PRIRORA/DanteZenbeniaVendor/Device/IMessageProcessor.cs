/*
 * Declares the receiver that a device forwards incoming vendor messages to.
 */
using PRIRORA.DanteZenbeniaVendor.Implementation;

namespace PRIRORA.DanteZenbeniaVendor.Device
{
    public interface IMessageProcessor
    {
        void ProcessDeviceMessage(DeviceMessage message);
    }
}
