using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Enum instantation for Device Update Module sub parameters.
    /// </summary>
    internal enum PartitionProvider
    {
        /// <summary>
        /// These are positional values; the member after lastManager is explicitly 15, so values 10
        /// to 14 are unused.
        /// </summary>
        captionID,
        firstAddress,
        rootLog,
        namesMap,
        lastTimer,
        timerLength,
        parentUri,
        rootVersion,
        valuesList,
        lastManager,

        childColor = 15
    }
}
