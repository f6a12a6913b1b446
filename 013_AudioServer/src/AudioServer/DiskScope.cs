/*
 * Maps an AssignerRegularity value to a processing block type.
 */
namespace AudioServer
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.AudioServer.PathLib;

    interface DiskScope
    {
        Path.ProcessingBlockType FindStore(AssignerRegularity regularity);
    }
}
