/*
 * Drives the MADI ports carried over a Blacklight connection. JoinStubAndPublishLine switches
 * ports active or inactive from the sample rate and the device type. DisposeToolbarAndPublishLine
 * first stamps a TDM scheme on every primary MADI connector. It then asks ActivatorSet for a
 * configuration that matches that scheme, the stream index and the sample rate, and applies it to
 * the connectors in driver order.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal class PackageStream : DisposableObject
    {
        private readonly IBlacklightEnvironment environment;

        private readonly SeverityTraceSource trace;

        private readonly MadiOnBlacklightDriver madiDriver;

        private readonly IProvidesBlacklightPortMode portModeProvider;

        public PackageStream(IBlacklightEnvironment environment, MadiOnBlacklightDriver madiDriver, IProvidesBlacklightPortMode portModeProvider, SeverityTraceSource trace)
        {
            this.environment = environment;
            this.madiDriver = madiDriver;
            this.portModeProvider = portModeProvider;
            this.trace = trace;
        }

        internal void JoinStubAndPublishLine(BlacklightDeviceType deviceType)
        {
            // Ports are limited only at 44.1 kHz with a bridge device type. A null sample rate
            // compares unequal, which leaves every port active.
            bool flag = this.environment.SampleRateStatus.SampleRate == SampleRate.Hz44100 && deviceType.IsBridgeDeviceType();
            foreach (PrimaryMadiPortDriver primaryMadiPortDriver in this.madiDriver.PrimaryMadiPortDrivers)
            {
                // In the limited case, ports with IndexOnHost 0 to 3 stay active; IndexOnHost 5,
                // for example, goes inactive.
                primaryMadiPortDriver.IsActive = (!flag || primaryMadiPortDriver.IndexOnHost < 4);
            }
        }

        internal void DisposeToolbarAndPublishLine(int streamIndex)
        {
            // The scheme is set on the connectors before the lookup, so it stays applied even when
            // no configuration is returned. The using statement skips Dispose for a null result.
            using (PageContext pageContext = ActivatorSet.PublishLine(this.ApplyTdmScheme(), streamIndex, this.environment.SampleRateStatus))
            {
                if (pageContext == null)
                {
                    return;
                }

                this.trace.TraceEvent(TraceEventType.Information, 0, "RefreshTdmChannelConnectionStates {0}: applying {1}.", new object[]
                {
                    this,
                    pageContext
                });

                pageContext.DisconnectFunctionAndPublishLine(this.madiDriver.PrimaryMadiPortDrivers.Select(driver => driver.MadiConnector));
            }
        }

        private TdmScheme ApplyTdmScheme()
        {
            TdmSchemeApplier applier = new TdmSchemeApplier();
            applier.scheme = this.SelectTdmScheme();
            this.madiDriver.PrimaryMadiPortDrivers.ForEach(applier.Apply);
            return applier.scheme;
        }

        private TdmScheme SelectTdmScheme()
        {
            // Bridge is chosen when bridge devices are supported and the port is in bridge mode,
            // and also whenever locking to MADI over Blacklight is unavailable. Standard64 is
            // chosen only otherwise.
            if (Options.Options.SupportsBridgeDevices && this.portModeProvider.BlacklightPortMode.IsBridgeMode())
            {
                return TdmScheme.Bridge;
            }

            if (!Options.Options.CanLockToMadiOverBlacklight)
            {
                return TdmScheme.Bridge;
            }

            return TdmScheme.Standard64;
        }

        private sealed class TdmSchemeApplier
        {
            public TdmScheme scheme;

            public void Apply(PrimaryMadiPortDriver portDriver)
            {
                portDriver.MadiConnector.SetTdmScheme(this.scheme);
            }
        }
    }
}
