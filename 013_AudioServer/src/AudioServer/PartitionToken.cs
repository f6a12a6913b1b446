/*
 * Contract taking a source and a destination, each an AssignerRegularity plus index.
 */
using PRIRORA.NetworkTypes;

namespace AudioServer;

internal interface PartitionToken
{
    void HideResource(AssignerRegularity sourceRegularity, int sourceIndex, AssignerRegularity destRegularity, int destIndex);
}
