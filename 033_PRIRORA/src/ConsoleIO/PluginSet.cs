/*
 * Serves IHasMidiControllers by forwarding each index to the shared audio engine's MIDI
 * controllers.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.TalbeVik.IO;

namespace ConsoleIO {
    internal sealed class PluginSet : IHasMidiControllers
    {
        MidiController IHasMidiControllers.GetMidiController(int index)
        {
            return AudioEngine.Instance.GetMidiController(index);
        }
    }
}
