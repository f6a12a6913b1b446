/*
 * Abstract base for sound card firmware updaters: it holds a current version and a hardware
 * variant that any code can read but only derived classes can set. Derived classes must implement
 * IncreaseProject, which takes a variant and a new version, and ListMemory.
 */
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Base class for SoundCardFirmwareUpdater classes
    /// </summary>
    public abstract class DspSoundCardFirmwareUpdater
    {
        private uint _currentVersion;
        private DspSoundCardHardwareVariant _hardwareVariant;

        internal abstract void IncreaseProject(DspSoundCardHardwareVariant variant, uint newVersion);
        
        internal abstract void ListMemory();


        public uint CurrentVersion
        {
            get { return _currentVersion; }
            protected set { _currentVersion = value; }
        }
        public DspSoundCardHardwareVariant HardwareVariant
        {
            get { return _hardwareVariant; }
            protected set { _hardwareVariant = value; }
        }
    }
}
