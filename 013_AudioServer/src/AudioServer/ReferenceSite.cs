/*
 * Contract with one void method that takes an LedColourType value.
 */
using PRIRORA.NetworkTypes;

namespace AudioServer;

internal interface ReferenceSite
{
    void CopyView(LedColourType colour);
}
