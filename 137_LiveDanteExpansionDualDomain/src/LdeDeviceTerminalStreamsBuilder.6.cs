namespace LiveDanteExpansion.DualDomain
{
    using System;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.TempestDante.IODevice;

    /// <summary>
    /// <see cref="DeviceTerminalStreamsBuilder"/> that configures stream with <see cref="Terminal"/>
    /// at LDE.
    /// </summary>
    internal sealed class LdeDeviceTerminalStreamsBuilder : DeviceTerminalStreamsBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LdeDeviceTerminalStreamsBuilder"/> class.
        /// </summary>
        /// <param name="danteDeviceDriver">The <see cref="DanteDeviceDriver"/>.</param>
        /// <param name="dualDomainDeviceConfiguration">The <see cref="ISpecifiesDualDomainDevice"/> to use.</param>
        public LdeDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration)
            : base(danteDeviceDriver, BuildMadiTerminal(danteDeviceDriver), dualDomainDeviceConfiguration)
        {
            // Nothing to do.
        }

        /// <summary>
        /// Throws when the driver has no host domain, since no MADI terminal address can be formed
        /// without one. The base constructor is therefore never reached for such a driver.
        /// </summary>
        private static Terminal BuildMadiTerminal(DanteDeviceDriver danteDeviceDriver)
            => danteDeviceDriver.NetHost is not { } host
            ? throw new ArgumentException("Device has no Host domain", nameof(danteDeviceDriver))
            : host.Address.HostID.BuildMadiTerminalAtLiveDanteExpansionDevice();
    }
}
