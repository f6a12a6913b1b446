/*
 * Exposes a single processing block through one read-only property.
 */
namespace AudioServer
{
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    interface ClientSerializer
    {
        ProcessingBlock FreeBookmark { get; }
    }
}
