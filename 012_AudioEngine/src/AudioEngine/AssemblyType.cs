namespace AudioEngine
{
    // Enum values of parameters to be passed from host control
    internal enum AssemblyType
    {
        /// <summary>
        /// The numeric values are sent to the DSP as the card id in the start message, so their
        /// order must not change.
        /// </summary>
        captionID,    // Firmware 041
        firstAddress, // 023 update version A
        rootLog,      // 023 update version B
        namesMap,     // 053 update version A
        lastTimer     // 053 update version B
    }
}
