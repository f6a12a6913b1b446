/*
 * Gives each left and right entry a fixed, explicit code; the codes skip values, so each one must
 * be read from its own declaration.
 */
namespace PRIRORA.IOCard
{
    // ReSharper disable InconsistentNaming

    internal enum ToolboxServerLayout
    {
        Left = 0,
        Right = 2,
        LeftAudioEnabled = 18,
        RightAudioEnabled = 34,
        LeftLayerChanged = 35,
        LeftMuteAll = 36,
        RightLayerChanged = 37,
        RightMuteAll = 38,
        LeftAudioRensaviaEnabled = 49,
        LeftAudioAnalogEnabled = 50,
        LeftAudioHd = 51,
        RightAudioRensaviaEnabled = 52,
        RightAudioAnalogEnabled = 53,
        RightAudioHd = 54,
    }

    // ReSharper restore InconsistentNaming
}
