/*
 * Extends StreamOptions, so implementers also expose its ProcessingBlock, and adds three members.
 */
using PRIRORA.NetworkTypes;
using System;

namespace AudioServer;

internal interface QueueLoader : StreamOptions
{
    void BatchBuildVector();
    SoloBusToFeed LoadTeltanex { get; }
    Nullable<int> DisposeReference();
}
