/*
 * Base class for providers that supply static streams for one device classification.
 * GetStaticStreams checks that the host's classification matches and looks up the host's
 * dual-domain configuration by name. It then requires both channel configurations and passes a
 * builder made by the subclass to the shared StreamsBuilder. When a device is not handled it
 * returns null, not an empty array.
 */
namespace PRIRORA.DualDomainRouting
{
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.IODevice;
    using SolraLor.Domains;
    using NetworkTypes.IODevice;
    using PRIRORA.RoutingEngine.Streaming;
    using Severity;
    using TempestDante.IODevice;
    using TempestDante.IODevice.Routing.Construction;
    using UtilsLib;

    public abstract class StaticStreamsProvider : IProvidesStaticStreams
    {
        /// <summary>
        /// A single static logger, shared by every subclass, that passes on warnings and more
        /// severe events.
        /// </summary>
        private static readonly SeverityTraceSource GlobalSeverityLogger = new SeverityTraceSource("StaticStreamsProvider", SourceLevels.Warning);
        private readonly Classification _deviceClassification;
        private readonly StreamsBuilder _streamsBuilder;
        private readonly IProvidesDualDomainDevices _dualDomainDevicesProvider;

        /// <summary>
        /// Called only after validation, so the configuration is non-null and has both channel
        /// configurations.
        /// </summary>
        protected abstract DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(DanteDeviceDriver danteDeviceDriver, ISpecifiesDualDomainDevice dualDomainDeviceConfiguration);

        protected StaticStreamsProvider(DanteDeviceClassification danteDeviceClassification, StreamsBuilder streamsBuilder, IProvidesDualDomainDevices dualDomainDevicesProvider)
        {
            PriroraAssert.Assert(danteDeviceClassification != null);
            PriroraAssert.Assert(streamsBuilder != null);
            PriroraAssert.Assert(dualDomainDevicesProvider != null);
            _deviceClassification = danteDeviceClassification;
            _dualDomainDevicesProvider = dualDomainDevicesProvider;
            _streamsBuilder = streamsBuilder;
        }

        #region IProvidesStaticStreams Members

        /// <summary>
        /// This is an explicit interface implementation, so the classification can be read only
        /// through IProvidesStaticStreams.
        /// </summary>
        Classification IProvidesStaticStreams.DeviceClassification
        {
            get { return _deviceClassification; }
        }

        Stream[] IProvidesStaticStreams.GetStaticStreams(DanteDeviceDriver danteDeviceDriver)
        {
            var host = danteDeviceDriver.NetHost;
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration;
            // A device with a different classification, or one with no configuration, gives null
            // without logging.
            if (TryValidateDevice(host, out dualDomainDeviceConfiguration) == false)
            {
                return null; // not a dual domain device we're interested in, so no static streams
            }

            // Only a configuration that lacks a channel side is logged; it still gives null.
            if (dualDomainDeviceConfiguration.DualDomainChannelsInputConfiguration == null ||
                dualDomainDeviceConfiguration.DualDomainChannelsOutputConfiguration == null)
            {
                GlobalSeverityLogger.TraceEvent(TraceEventType.Warning, 0, "Invalid dual domain configuration specified.");
                return null;
            }

            return _streamsBuilder.BuildStreamsAtDanteDevice(BuildDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration)).ToArray();
        }

        private bool TryValidateDevice(Host host, out ISpecifiesDualDomainDevice deviceConfiguration)
        {
            PriroraAssert.Assert(host != null);
            // The device's classification must equal this provider's classification exactly.
            if (_deviceClassification.Equals(host.Classification) == false)
            {
                deviceConfiguration = null;
                return false;
            }

            // The lookup is by host name; null means the device is not configured for dual domain.
            deviceConfiguration = _dualDomainDevicesProvider.GetConfigurationOfDevice(host.Name);
            return deviceConfiguration != null;
        }

        #endregion
    }
}
