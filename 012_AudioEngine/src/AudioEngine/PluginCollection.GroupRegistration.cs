/*
 * Builds one firmware updater for a DSP. It starts with the Non020 variant and zero versions,
 * creates the version label and reports "Not connected" on it. It then creates the update button.
 * Both functions keep a reference back to this object and read its state later.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.UtilsLib;
using AudioEngine;

namespace AudioEngine
{
    sealed partial class PluginCollection
    {
        private uint requiredVersion;
        private readonly VersionDataFunction versionData;
        private readonly FirmwareUpdateFunction updateFunction;
        private readonly string dspDisplayName;

        public PluginCollection(string namePrefix, string dspDisplayName)
            : base()
        {
            this.dspDisplayName = dspDisplayName;
            HardwareVariant = ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Non020;
            CurrentVersion = 0;
            RequiredVersion = 0;

            // dspDisplayName and HardwareVariant are assigned above because SendVersion reads them
            // right away to name the label entry.
            versionData = new VersionDataFunction(namePrefix, this);
            versionData.SendVersion(String.Empty, String.Empty, "Error: Not connected", false);

            updateFunction = new FirmwareUpdateFunction(namePrefix, this);
        }

        private uint RequiredVersion { get { return requiredVersion; } set { requiredVersion = value; } }

        private String DspDisplayName { get { return dspDisplayName; } }
    }
}
