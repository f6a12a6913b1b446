using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Routing
{
    /// <summary>
    /// A device's connection on one local network interface: the interface it is reached through
    /// and the status the device last reported for its own interface on that network (null until
    /// it reports).
    /// </summary>
    public sealed class DeviceConnection
    {
        public DeviceConnection(string interfaceName, NetworkInterfaceStatus remoteInterfaceStatus)
        {
            InterfaceName = interfaceName;
            RemoteInterfaceStatus = remoteInterfaceStatus;
        }

        public string InterfaceName { get; }

        public NetworkInterfaceStatus RemoteInterfaceStatus { get; set; }

        public override string ToString()
        {
            return $"{InterfaceName} => {RemoteInterfaceStatus}";
        }
    }
}
