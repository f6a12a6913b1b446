/*
 * Exposes the audio engine's MIDI controllers through IHasMidiControllers by forwarding each
 * lookup to the AudioEngine singleton instance.
 */
using PRIRORA.TalbeVik.IO; 
using PRIRORA.AudioEngineLib;

namespace ConsoleIO
{
    sealed class AudioEngineMidiControllers : PRIRORA.TalbeVik.IO.IHasMidiControllers
    {
        public AudioEngineMidiControllers()
        {

        }

        /// <summary>
        /// Explicit implementation, so callers can only reach this through an IHasMidiControllers
        /// reference.
        /// </summary>
        MidiController IHasMidiControllers.GetMidiController(int ctrlRef)
        {
            return PRIRORA.AudioEngineLib.AudioEngine.Instance.GetMidiController(ctrlRef);
        }
    }
}
