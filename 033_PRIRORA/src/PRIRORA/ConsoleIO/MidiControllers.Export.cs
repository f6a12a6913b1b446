/*
 * Shared export of IHasMidiControllers that forwards each MIDI controller lookup by device index
 * to the AudioEngine singleton, keeping no state itself.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.TalbeVik.IO;

namespace PRIRORA.ConsoleIO
{
    [Export(typeof(IHasMidiControllers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TextFileAttribute : IHasMidiControllers
    {
        MidiController IHasMidiControllers.GetMidiController(int deviceIndex)
        {
            return AudioEngine.Instance.GetMidiController(deviceIndex);
        }
    }
}
