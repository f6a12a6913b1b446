using System.ComponentModel.Composition;
using SolteRen;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Represents an singleton object that constructs <see cref="Connection.ConnectionParameters"/> sensibly
    /// for use on Dante device connections.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    [Export(typeof(DeviceComponentBuilder)), PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class DanteConnectionFactory : DeviceComponentBuilder
    {
        private readonly Terminal remoteDantePortTerminalDescriptor;

        /// <summary>
        /// The Dante port number (0) to be used for device connections.
        /// </summary>
        public const short RemoteDeviceDantePortNumber = 0;

        private DanteConnectionFactory()
        {
            // Every connection terminates on the local node at Dante port 0.
            remoteDantePortTerminalDescriptor = new Terminal(NetManager.Instance.LocalId, RemoteDeviceDantePortNumber);
        }

        /// <summary>
        /// The base handler runs first; then one connection carrying both audio and audio
        /// parameters is registered for the newly integrated device.
        /// </summary>
        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);

            NetManager.Instance.Connections.Register(
                DeploySymbol(danteDeviceDriver, Signals.Audio | Signals.Control));
        }

        /// <summary>
        /// Builds a <see cref="Terminal"/> object for terminating a device on the given Dante network node.
        /// </summary>
        /// <param name="danteDeviceDriver">
        /// Device driver for the Dante device that will terminate the connection.
        /// </param>
        /// <returns>
        /// A <see cref="Terminal"/> object with the correct configuration for terminating the connections for a
        /// device on the host of <paramref name="danteDeviceDriver"/>.
        /// </returns>
        public static Terminal BuildDanteTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            PriroraAssert.Assert(danteDeviceDriver != null);
            Host deviceHostDomain = danteDeviceDriver.NetHost;
            // A driver with no host domain cannot be given a terminal, so ArgumentException is
            // thrown instead of a null reference.
            if (deviceHostDomain == null)
            {
                throw new System.ArgumentException("Device has null host domain", "danteDeviceDriver");
            }
            return deviceHostDomain.Address.HostID.BuildDanteTerminal();
        }
    }
}
