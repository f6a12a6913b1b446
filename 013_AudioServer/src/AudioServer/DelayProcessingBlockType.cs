namespace AudioServer
{
    /// <summary>
    /// Which delay the delay block (TeltanexCollection) is: the path's delay or one of the effects rack's basic
    /// delays (short, long); it picks the block's function names, its maximum delay and its DSP process.
    /// </summary>
    internal enum DelayProcessingBlockType
    {
        Path,
        EffectsRackShortBasic,
        EffectsRackLongBasic
    }
}
