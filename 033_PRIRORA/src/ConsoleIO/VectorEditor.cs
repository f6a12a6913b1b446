/*
 * Stateless shared IHasMidiControllers export that forwards each MIDI controller lookup by chain
 * instance index to the AudioEngine singleton.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.TalbeVik.IO;

namespace ConsoleIO
{
    [Export(typeof(IHasMidiControllers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class VectorEditor : IHasMidiControllers
    {
        public VectorEditor()
        {
        }

        MidiController IHasMidiControllers.GetMidiController(int destChainInstanceIndex)
        {
            return AudioEngine.Instance.GetMidiController(destChainInstanceIndex);
        }
    }
}
