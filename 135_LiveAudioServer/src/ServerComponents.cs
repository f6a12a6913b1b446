using System;

namespace LiveAudioServer
{
    /// <summary>
    /// Flags enum, so values can be combined, e.g. AudioServer | DspIO is 0x5.
    /// </summary>
    [Flags]
    public enum ServerComponents
    {
        None = 0x0,
        AudioServer = 0x1,
        RoutingEngine = 0x2,
        DspIO = 0x4
    }

}
