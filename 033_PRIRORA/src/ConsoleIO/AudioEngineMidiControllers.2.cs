/*
 * Exposes MIDI controllers through IHasMidiControllers by handing each requested index straight to
 * the shared AudioEngine instance, so callers need no direct reference to the engine.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;

namespace ConsoleIO
{
    /// <summary>
    /// IHasMidiControllers implementation that forwards to the AudioEngine.
    /// </summary> 
    internal sealed class AudioEngineMidiControllers : IHasMidiControllers
    {
        #region Implementation of IHasMidiControllers

        MidiController IHasMidiControllers.GetMidiController(int index)
        {
            return AudioEngine.Instance.GetMidiController(index);
        }

        #endregion Implementation of IHasMidiControllers
    }
}
