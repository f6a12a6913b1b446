/*
 * Drives the MADI ports of one MadiOnBlacklight driver for the current sample rate.
 * DisconnectGroupAndClonePane sets which primary MADI port drivers are active.
 * LoadAssistantAndClonePane picks a TDM scheme, pushes it to every connector, builds a TDM
 * configuration from OptionsFactory, traces it and applies it to the connectors.
 */
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using System.Diagnostics;
using PRIRORA.SolraLor;

namespace Blacklight
{
    internal class TreeNodeLoader : DisposableObject
    {
        private readonly IBlacklightEnvironment environment;

        private readonly SeverityTraceSource traceSource;

        private readonly MadiOnBlacklightDriver madiOnBlacklight;

        private readonly IProvidesBlacklightPortMode portModeProvider;

        public TreeNodeLoader(IBlacklightEnvironment environment, MadiOnBlacklightDriver madiOnBlacklight, IProvidesBlacklightPortMode portModeProvider, SeverityTraceSource traceSource) {
            this.environment = environment;
            this.madiOnBlacklight = madiOnBlacklight;
            this.portModeProvider = portModeProvider;
            this.traceSource = traceSource;
        }

        internal void DisconnectGroupAndClonePane(BlacklightDeviceType deviceType) {
            bool limitPorts;
            SampleRate? sampleRate = environment.SampleRateStatus.SampleRate;
            SampleRate limitedRate = SampleRate.Rate96k;
            // Limiting needs a known sample rate equal to Rate96k and a MadiBridge device, so an
            // unknown rate leaves every port active; at 96k with MadiBridge, ports with
            // IndexOnHost 0 to 3 stay active and higher ones become inactive.
            limitPorts = (((sampleRate.GetValueOrDefault() == limitedRate) ? sampleRate.HasValue : false) && deviceType == BlacklightDeviceType.MadiBridge);
            foreach (PrimaryMadiPortDriver driver in madiOnBlacklight.PrimaryMadiPortDrivers) {
                driver.IsActive = (!limitPorts || driver.IndexOnHost < 4);
            }
        }

        internal void LoadAssistantAndClonePane(int index) {
            // The scheme is set on the connectors while the argument is evaluated, so it stays
            // applied even when BuildMemory returns null and the method returns early; a null
            // resource in using is not disposed.
            using (FormProvider tdmConfiguration = OptionsFactory.BuildMemory(ApplyTdmScheme(), index, environment.SampleRateStatus)) {
                if (tdmConfiguration == null) {
                    return;
                }
                this.traceSource.TraceEvent(TraceEventType.Information, 0, "RefreshTdmChannelConnectionStates {0}: applying {1}.", new object[]
                {
                    this,
                    tdmConfiguration
                });
                tdmConfiguration.OpenDomainAndClonePane(from p in madiOnBlacklight.PrimaryMadiPortDrivers
                                    select p.MadiConnector);
            }
        }

        private TdmScheme ApplyTdmScheme() {
            TdmScheme scheme = SelectTdmScheme();
            madiOnBlacklight.PrimaryMadiPortDrivers.ForEach(driver => driver.MadiConnector.SetTdmScheme(scheme));
            return scheme;
        }

        /// <summary>
        /// Bridge mode, when supported, and configurations that cannot lock to MADI over Blacklight
        /// use SixtyFour; only the rest use Sixteen.
        /// </summary>
        private TdmScheme SelectTdmScheme() {
            if (Options.Options.SupportsBlacklightBridge && portModeProvider.BlacklightPortMode == BlacklightPortMode.Bridge) {
                return TdmScheme.SixtyFour;
            }
            if (!Options.Options.CanLockToMadiOverBlacklight) {
                return TdmScheme.SixtyFour;
            }
            return TdmScheme.Sixteen;
        }
    }
}
