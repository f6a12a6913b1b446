/*
 * Applies one legacy Live Recorder setting. It may engage group rehearse mode for the recorder
 * number. It then gives ownership of that recorder's channel block to a recorder host built from
 * the assigner arguments and creates that host's routes.
 */
namespace LiveAudioServer
{
    using System.Diagnostics;

    using PRIRORA.AudioServer.CentreSectionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RehearseMode.RemoteClientSupport;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    public class ImageInvokerDriveConverter
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("LiveRecorderLegacySettingsApplier", SourceLevels.Information);

        public static void AddCommand(int recorderNumber, bool rehearseModeEngaged, AssignerRegularity regularity, int regular, int index)
        {
            // Recorder number 0 stands for "NotInUse": it is logged and nothing else changes.
            if (recorderNumber == 0)
            {
                Log.TraceEvent(TraceEventType.Information, 0, string.Format("Ignoring legacy Live Recorder [{0} {1} {2}] settings as recorder 'NotInUse'", regularity, regular, index));
                return;
            }

            var groupRehearseMode = TempestCentreSection.EarlyAccess.GetGroupRehearseModeFunction(recorderNumber);
            PriroraAssert.Assert(groupRehearseMode != null, string.Format("groupRehearseMode does not exost for recorder number {0}.", recorderNumber));
            // The flag can only engage rehearse mode: false leaves the group's current state as it
            // is rather than clearing it.
            if (rehearseModeEngaged)
            {
                groupRehearseMode.GroupRehearseMode = rehearseModeEngaged;
                Log.TraceEvent(TraceEventType.Information, 0, string.Format("Set group rehearse mode {0} to be engaged using legacy recorder number setting.", recorderNumber));
            }

            // The inputs must use the MADI card or Blacklight card regularity, a regular that is
            // valid for it, and an index of at least 1.
            PriroraAssert.Assert(regularity == AssignerRegularity.MadiCardIo || regularity == AssignerRegularity.BlacklightCardIo, string.Format("Regularity was not expected type of PerMadiCard or PerBlacklightCard, but {0} instead.", regularity));
            PriroraAssert.Assert(regularity.IsRegularValid(regular) && index > 0, string.Format("regularity {0} not valid or index {1} not greater than 0.", regularity, index));

            var aBlockOwner = new RecorderHostId(regularity, regular, index);
            // The only block number is the recorder number itself. For example, recorder 3 with
            // MadiCardIo, regular 2 and index 1 makes host (MadiCardIo, 2, 1) own block 3.
            var chanelNumbers = new[] { recorderNumber };
            Singleton<RecorderRoutingManager>.Instance.SetChannelBlocksOwnership(chanelNumbers, aBlockOwner);
            // Routes are built after ownership is set, so they use the owner just assigned.
            Singleton<RecorderRoutingManager>.Instance.MakeRecorderRoutes(aBlockOwner);
        }
    }
}
