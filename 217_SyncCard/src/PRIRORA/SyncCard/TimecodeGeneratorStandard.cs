namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Defines the standard of timecode to use in the timecode generator and possibly
    /// timecode reader, depending on the current hardware.
    /// Main Defs: GENSTDMAP
    /// </summary>
    public enum TimecodeGeneratorStandard
    {
        /// <summary>
        /// European PAL standard
        /// </summary>
        EbuPal = 0,

        /// <summary>
        /// American SMPU Non-drop frame standard
        /// </summary>
        Smpte = 1,

        /// <summary>
        /// Film standard
        /// </summary>
        Film = 2,

        /// <summary>
        /// American SMPU Drop frame standard
        /// </summary>
        SmpteDrop = 3
    }
}
