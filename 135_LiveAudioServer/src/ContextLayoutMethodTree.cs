/*
 * Flag bits combined with bitwise OR; zero sets no option.
 */
using System;

namespace LiveAudioServer;

[Flags]
public enum NameOptions
{
    outputCollection = 0,
    HideDotsInNames = 1,
    HideLatencyCompensationInfo = 2,
    HideDanteDeviceMarker = 4,
}
