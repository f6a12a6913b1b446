/*
 * Implements IHasMidiControllers by passing each controller lookup unchanged to the AudioEngine
 * singleton.
 */
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.IO;
using PRIRORA.AudioEngineLib;

namespace PRIRORA.ConsoleIO
{
    sealed class BuilderResolver : IHasMidiControllers
    {
        #region IHasMidiControllers Members

        MidiController IHasMidiControllers.GetMidiController(int muteFromRow)
        {
            return AudioEngine.Instance.GetMidiController(muteFromRow);
        }

        #endregion
    }
}
