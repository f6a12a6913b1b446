using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode.RemoteClientSupport;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace LiveAudioServer
{
    /// <summary>
    /// Applies the legacy recorder number/recorder rehearse mode to the recorder group rehearse mode via the <see cref="IProvidesGroupRehearseMode"/> API.
    /// </summary>
    public class ProjectManagerActivityQueue
    {
        /// <summary>
        /// Severity trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "LiveRecorderLegacySettingsApplier", SourceLevels.Information );

        /// <summary>
        /// Applies the settings to the appropriate function.
        /// </summary>
        /// <param name="recorderNumber">The recorder number.</param>
        /// <param name="rehearseModeEngaged">True if rehearse mode is being engaged.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="regular">The regular.</param>
        /// <param name="index">The index.</param>
        public static void FindStore( int recorderNumber, bool rehearseModeEngaged, AssignerRegularity regularity, int regular, int index )
        {
            // A recorder number of 0 means the recorder is not in use, so nothing is applied and
            // no routes are made.
            if ( recorderNumber == 0 )
            {
                traceSource.TraceEvent( TraceEventType.Information, 0, string.Format( "Ignoring legacy Live Recorder [{0} {1} {2}] settings as recorder 'NotInUse'", regularity, regular, index ) );
                return;
            }

            var groupRehearseMode = TempestCentreSection.EarlyAccess.GetGroupRehearseModeFunction( recorderNumber );
            PriroraAssert.Assert( groupRehearseMode != null, string.Format( "groupRehearseMode does not exost for recorder number {0}.", recorderNumber ) );

            // Rehearse mode is only ever switched on here; a false setting leaves the group's
            // current rehearse mode unchanged.
            if ( rehearseModeEngaged )
            {
                groupRehearseMode.GroupRehearseMode = rehearseModeEngaged;
                traceSource.TraceEvent( TraceEventType.Information, 0, string.Format( "Set group rehearse mode {0} to be engaged using legacy recorder number setting.", recorderNumber ) );
            }

            // Ownership and routing apply only to MADI or Blacklight card hosts with a valid
            // regular and a one-based index above 0.
            PriroraAssert.Assert( regularity == AssignerRegularity.PerMadiCard || regularity == AssignerRegularity.PerBlacklightCard, string.Format( "Regularity was not expected type of PerMadiCard or PerBlacklightCard, but {0} instead.", regularity ) );
            PriroraAssert.Assert( AssignerRegularityHelper.IsRegularValid(regularity, regular) && index > 0, string.Format( "regularity {0} not valid or index {1} not greater than 0.", regularity, index ) );

            var hostId = new RecorderHostId( regularity, regular, index );
            // Exactly one recorder number is handed over to be owned by this host.
            var recorderNumbersToBeOwned = new[] { recorderNumber };

            // Ownership of the recorder's channel blocks must be set before the routes for that
            // host are made.
            Singleton<RecorderRoutingManager>.Instance.SetChannelBlocksOwnership( recorderNumbersToBeOwned, hostId );
            Singleton<RecorderRoutingManager>.Instance.MakeRecorderRoutes( hostId );
        }
    }
}
