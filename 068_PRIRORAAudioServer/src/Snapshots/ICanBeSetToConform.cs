/*
 * Internal contract for setting a filter to conform to a path, given a cue id and an add flag.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Snapshots
{
    internal interface ICanBeSetToConform
    {
        bool SetFilterToConform(RegularAndRegularity pathRegularityRegular, string cueId, bool addPath);
    }
}
