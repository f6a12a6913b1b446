/*
 * Satisfies IHasMidiControllers by forwarding each MIDI controller request, with the index
 * unchanged, to the AudioEngine singleton.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.TalbeVik.IO;

namespace ConsoleIO
{
    internal sealed class FileContext : IHasMidiControllers
    {
        public FileContext()
        {
        }

        /// <summary>
        /// Explicit implementation, so this method is callable only through the interface.
        /// </summary>
        MidiController IHasMidiControllers.GetMidiController(int midiControllerIndex)
        {
            return AudioEngine.Instance.GetMidiController(midiControllerIndex);
        }
    }
}
