namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Meter type numbers of the process blocks that name them (the numbers their copies from
    /// another version pass: de-esser src/AudioEngine/GroupEventArgs.cs, multi-band compressor
    /// src/AudioEngine/PathStream.cs, auto mix member src/AudioEngine/LineStack.cs).
    /// </summary>
    public static class MeterType
    {
        public const int DeEsser = 8;
        public const int MultiBandComp = 15;
        public const int AutoMixerGateGain = 32;
        public const int AutoMixerAutoGain = 33;
    }
}
