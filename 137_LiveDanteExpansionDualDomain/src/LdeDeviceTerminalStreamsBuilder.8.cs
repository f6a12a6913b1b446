/*
 * Specialises DeviceTerminalStreamsBuilder for the LDE by deriving the MADI terminal from the
 * driver's network host address before the base constructor runs. The rest of the stream building
 * comes from the base class.
 */
namespace LiveDanteExpansion.DualDomain
{
    #region Using Directives

    using PRIRORA.DualDomainRouting;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.TempestDante.IODevice;

    #endregion

    /// <summary>
    /// Builds device terminal for dual-domain devices configured on the current LDE device using Madi driver HostID fetched from danteDeviceDriver.
    /// </summary>
    internal sealed class LdeDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
    {
        #region Constructors and Destructors

        /// <summary>
        /// Created per driver and configuration by LdeStaticStreamsProvider, not through MEF.
        /// </summary>
        public LdeDeviceTerminalStreamsBuilder(
            DanteDeviceDriver danteDeviceDriver, 
            ISpecifiesDualDomainDevice ledDualDomainDeviceConfig)
            : base(
                danteDeviceDriver, 
                BuildLdeMadiTerminal(danteDeviceDriver), 
                ledDualDomainDeviceConfig)
        {
        }

        /// <summary>
        /// Runs as a base-constructor argument, so it executes before the base sees the driver. A
        /// driver without a NetHost fails here with ArgumentException naming the driver parameter.
        /// </summary>
        private static PRIRORA.SolraLor.Connections.Terminal BuildLdeMadiTerminal(DanteDeviceDriver danteDeviceDriver)
        {
            Host host = danteDeviceDriver.NetHost;
            if (host == null)
            {
                throw new System.ArgumentException("Device has no Host domain", "danteDeviceDriver");
            }

            return host.Address.HostID.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }

        #endregion
    }
}
