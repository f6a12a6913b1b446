namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Data classification used to group plugins in the Plugin Manager UI
    /// </summary>
    public enum EffectCategory
    {
        /// <summary>
        /// Numeric values follow declaration order. The specific kinds come after Tools, so new
        /// members should be added at the end to keep existing values.
        /// </summary>
        Delay,
        Dynamics,
        EQ,
        Modulation,
        Reverb,
        Other,
        Tools,
        EchoDelay,
        MultiTapDelay,
        Compressor,
        DynamicEQ,
        GFlexEQ,
        ParametricEQ,
        Chorus,
        Flanger,
        ErReverb,
        GuitarAmp,
        BasicDelay
    }
}
