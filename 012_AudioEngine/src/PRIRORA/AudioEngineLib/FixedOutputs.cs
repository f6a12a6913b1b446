namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// The output numbers of a block with a sidechain (key) output: any other output is the key.
    /// </summary>
    public static class FixedOutputs
    {
        public const int MAIN_OUT = 0;
    }
}
