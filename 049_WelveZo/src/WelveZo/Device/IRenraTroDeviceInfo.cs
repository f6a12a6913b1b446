/*
 * Read-only view of a device: its trace source, name and online state.
 */
namespace PRIRORA.WelveZo.Device
{
    internal interface IRenraTroDeviceInfo
    {
        System.Diagnostics.TraceSource TraceSource { get; }

        string Name { get; }

        bool IsOnline { get; }
    }
}
