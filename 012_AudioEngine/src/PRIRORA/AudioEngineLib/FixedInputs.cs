namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// The input numbers of a block with a sidechain (key) input.
    /// </summary>
    public static class FixedInputs
    {
        public const int MAIN_IN = 0;
        public const int SIDECHAIN_IN = 1;
    }
}
