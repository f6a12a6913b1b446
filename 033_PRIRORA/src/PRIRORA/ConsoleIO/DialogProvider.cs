/*
 * Exposes MIDI controllers as one shared MEF part, forwarding each lookup by index to the
 * AudioEngine singleton.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.TalbeVik.IO;

namespace PRIRORA.ConsoleIO
{
  [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IHasMidiControllers))]
  internal sealed class DialogProvider : IHasMidiControllers
  {
    public DialogProvider() {}

    MidiController IHasMidiControllers.GetMidiController(int controllerIndex)
    {
      return AudioEngine.Instance.GetMidiController(controllerIndex);
    }
  }
}
