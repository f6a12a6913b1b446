/*
 * Contract with one method taking an optional ProcessingBlockType; null is an allowed argument.
 */
using PRIRORA.AudioServer.PathLib;
using System;

namespace AudioServer;

internal interface DialogTree
{
    void IncreasePackage(Nullable<Path.ProcessingBlockType> blockType);
}
