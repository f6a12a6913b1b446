/*
 * Lets callers obtain a DeviceFactory without knowing the class that supplies it.
 */
namespace PRIRORA.DanteDotNet.Routing
{
    public interface IProvidesDeviceFactory
    {
        DeviceFactory DeviceFactory { get; }
    }
}
