/*
 * Extends StreamOptions, adding one parameterless void method to the inherited ProcessingBlock.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer;

internal interface TextFileToken : StreamOptions
{
    void ReduceForm();
}
