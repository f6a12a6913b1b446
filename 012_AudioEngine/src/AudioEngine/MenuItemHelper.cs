namespace AudioEngine
{
    /// <summary>
    /// The raw sample rate codes of the Live Dante Expansion's message 55, which
    /// DanteSampleRatePushHandler casts the message's number to and ViewConverter maps to a
    /// SampleRate. Written from those callers: no file shows the codes the device sends, so each
    /// member holds a value no other member holds, in the order of ViewConverter's table.
    /// </summary>
    internal enum MenuItemHelper
    {
        nameToken,
        reasonInstance,
        activeKeywords,
        parentData,
        firstId,
        keywords,
        colorEnabled,
        activeNames,
        syncObjectLength,
        reasonCount,
    }
}
