/*
 * Decides default automation per regularity and per auto section, builds an automated entity for a
 * snapshot storage, and reports an optional playback thread id.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public interface IGenericStorageAutomator
    {
        bool RegularityShouldBeAutomatedByDefault(AssignerRegularity regularity);

        bool AutoSectionShouldBeAutomatedByDefault(AutoSection autoSection);

        IAutomatedEntity BuildAutomatedEntity(SnapshotStorageGenericStorage snapshotStorageGenericStorage);

        int? PlaybackThreadId { get; }
    }
}
