/*
 * Read-only contract exposing an AssignerRegularity, two GenericFunction values and one boolean
 * flag.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer;

internal interface AspectLayout
{
    AssignerRegularity DisableProject { get; }
    GenericFunction GainFunction { get; }
    GenericFunction ResolvePath { get; }
    bool FormatResource { get; }
}
