/*
 * Contract producing a ConfigLayout from an AssignerRegularity and a ProcessingBlockType.
 */
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;

namespace AudioServer;

internal interface PageToken
{
    ConfigLayout IncreaseProject(AssignerRegularity regularity, Path.ProcessingBlockType blockType);
}
