namespace PRIRORA.A16_D16.ViewModels
{
    /// <summary>
    /// Fixed hardware facts of the A16.D16 stage box: analogue inputs 9 to 12 take microphones,
    /// as the A16_D16 driver's device specification gives them.
    /// </summary>
    public static class Constants
    {
        public static readonly ushort[] AnalogueAudioChannelInputsWithMic = new ushort[] { 9, 10, 11, 12 };
    }
}
