namespace AudioEngine
{
    /// <summary>
    /// Raw sample rate codes reported by a Blacklight II Bridge.
    /// </summary>
    internal enum ActivityTable
    {
        /// <summary>
        /// The codes are not in rate order, for example 7 is 96 kHz and 9 is 48 kHz, so never
        /// compare them numerically.
        /// </summary>
        None = 0,
        Rate384k = 1,
        Rate352k8 = 2,
        Rate44k1 = 3,
        Rate192k = 4,
        Rate176k4 = 5,
        Rate32k = 6,
        Rate96k = 7,
        Rate88k2 = 8,
        Rate48k = 9,
        Invalid = 15,
    }
}
