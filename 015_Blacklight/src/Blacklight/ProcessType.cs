/*
 * Applies settings that depend on sample rate and port mode to the primary MADI port drivers of
 * one Blacklight port. DisconnectTemplateAndFindStore decides which drivers are active.
 * ViewServerAndFindStore chooses a TDM scheme and pushes it to every connector, then lets
 * PluginDesigner pick a SelectionHelper layout that maps the connectors onto TDM slots.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal class ProcessType : DisposableObject
    {
        private readonly IBlacklightEnvironment environment;
        private readonly SeverityTraceSource trace;
        private readonly MadiOnBlacklightDriver madiOnBlacklight;
        private readonly IProvidesBlacklightPortMode portModeProvider;

        public ProcessType(IBlacklightEnvironment environment, MadiOnBlacklightDriver madiOnBlacklight, IProvidesBlacklightPortMode portModeProvider, SeverityTraceSource trace)
        {
            this.environment = environment;
            this.madiOnBlacklight = madiOnBlacklight;
            this.portModeProvider = portModeProvider;
            this.trace = trace;
        }

        internal void DisconnectTemplateAndFindStore(BlacklightDeviceType deviceType)
        {
            // The flag is true only for MadiIsolated with a bridge device type. In that case only
            // drivers with IndexOnHost 0 to 3 stay active; otherwise every driver is active.
            bool flag = (environment.SampleRateStatus.SampleRate == PRIRORA.NetworkTypes.SampleRate.MadiIsolated) && deviceType.IsBridgeDeviceType();
            foreach (PrimaryMadiPortDriver driver in madiOnBlacklight.PrimaryMadiPortDrivers)
            {
                driver.IsActive = !flag || (driver.IndexOnHost < 4);
            }
        }

        internal void ViewServerAndFindStore(int portIndex)
        {
            // ConfigureTdmScheme runs while the arguments are evaluated, so the scheme is set on
            // all connectors even when PublishDeployment returns null and nothing more is applied.
            // A null value in a using statement is simply not disposed.
            using (SelectionHelper configuration = PluginDesigner.PublishDeployment(ConfigureTdmScheme(), portIndex, environment.SampleRateStatus))
            {
                if (configuration == null)
                {
                    return;
                }
                trace.TraceEvent(TraceEventType.Information, 0, "RefreshTdmChannelConnectionStates {0}: applying {1}.", this, configuration);
                configuration.SortDriveAndFindStore(madiOnBlacklight.PrimaryMadiPortDrivers.Select(driver => driver.MadiConnector));
            }
        }

        private TdmScheme ConfigureTdmScheme()
        {
            TdmScheme scheme = this.SelectTdmScheme();
            madiOnBlacklight.PrimaryMadiPortDrivers.ForEach(driver => driver.MadiConnector.SetTdmScheme(scheme));
            return scheme;
        }

        /// <summary>
        /// Returns Eight when port modes are supported and the port is in bridge mode, or when
        /// locking to MADI over Blacklight is not allowed. Otherwise it returns Four.
        /// </summary>
        private TdmScheme SelectTdmScheme()
        {
            if (Options.Options.SupportsBlacklightPortModes && (BlacklightPortModeExtensiosns.IsBridgeMode(portModeProvider.BlacklightPortMode)))
            {
                return TdmScheme.Eight;
            }
            if (!Options.Options.CanLockToMadiOverBlacklight)
            {
                return TdmScheme.Eight;
            }

            return TdmScheme.Four;
        }
    }
}
