/*
 * Supplies MIDI controllers by number by forwarding each request to the shared audio engine
 * instance. The method is reachable only through an IHasMidiControllers reference.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.TalbeVik.IO;

namespace PRIRORA.ConsoleIO
{
    internal sealed class PaneSite : IHasMidiControllers
    {
        #region Implementation of IHasMidiController

        MidiController IHasMidiControllers.GetMidiController(int captionID)
        {
            return AudioEngine.Instance.GetMidiController(captionID);
        }

        #endregion Implementation of IHasMidiController
    }
}
