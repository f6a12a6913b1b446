/*
 * Looks up a stored path by its assigner regularity and an integer value.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.PathLib
{
    public interface IStoresPaths
    {
        PRIRORA.AudioServer.PathLib.Path FindPath(AssignerRegularity regularity, int regular);
    }
}
