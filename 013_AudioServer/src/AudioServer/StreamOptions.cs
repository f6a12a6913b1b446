/*
 * Base contract exposing one ProcessingBlock, which QueueLoader and TextFileToken both extend.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer;

internal interface StreamOptions
{
    ProcessingBlock EnableDockingPane { get; }
}
