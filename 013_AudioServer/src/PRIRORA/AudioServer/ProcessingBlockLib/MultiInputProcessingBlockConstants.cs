/*
 * Holds a compile-time input count of 2; as a const it is copied into calling assemblies when they
 * compile.
 */
namespace PRIRORA.AudioServer.ProcessingBlockLib;

public static class MultiInputProcessingBlockConstants
{
    public const int InputCount = 2;
}
