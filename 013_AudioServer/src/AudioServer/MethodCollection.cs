/*
 * Contract answering a boolean question for a given Path.ProcessingBlockType.
 */
using PRIRORA.AudioServer.PathLib;

namespace AudioServer;

internal interface MethodCollection
{
    bool CheckTextFile(Path.ProcessingBlockType blockType);
}
