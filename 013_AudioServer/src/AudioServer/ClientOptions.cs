/*
 * Contract mapping an AssignerRegularity to a Path.ProcessingBlockType value.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.PathLib;

namespace AudioServer;

internal interface ClientOptions
{
    Path.ProcessingBlockType AddCommand(AssignerRegularity regularity);
}
