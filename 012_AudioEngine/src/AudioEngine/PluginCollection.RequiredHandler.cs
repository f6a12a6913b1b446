/*
 * Updates the firmware status shown on the version label whenever the DSP connects or the
 * connection is lost. DisconnectPackage records the reported variant and current version, then
 * reads the required version from the variant's version file. It sets exactly one status, and
 * enables the update button only when both versions are valid and differ. SelectAddin resets
 * everything to the disconnected state. The versions stored here are the ones the update button
 * copies when a request starts.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

using AudioEngine;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    sealed partial class PluginCollection : DspSoundCardFirmwareUpdater
    {
        internal override void DisconnectPackage(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant, uint currentVersion)
        {
            HardwareVariant = hardwareVariant;
            CurrentVersion = currentVersion;
            // RequiredVersion is cleared first, so any early return below leaves it at zero, and a
            // later update request then fails its version check.
            RequiredVersion = 0;

            if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(hardwareVariant))
            {
                Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, DspDisplayName + " unsupported sound card hardware variant: "
                    + HardwareVariant.ToDescription());
                versionData.SendVersion(String.Empty, String.Empty, "Error: No current version", false);
                return;
            }

            // Zero means the file could not be used: update files are not accessible, the variant
            // has no entry, or reading or parsing failed.
            RequiredVersion = ReadRequiredVersion();
            if (RequiredVersion == 0)
            {
                versionData.SendVersion(String.Empty, String.Empty, "Error: Missing update file", false);
                return;
            }

            // A current version of 0 or 1 counts as missing, as the existing note says for 1.
            if (CurrentVersion == 0 || CurrentVersion == 1)   // 020 card programming not done should not report current version 1!
            {
                Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    DspDisplayName + " 020 card firmware current version is missing: "
                    + CurrentVersion.ToString(CultureInfo.InvariantCulture));
                versionData.SendVersion(String.Empty, String.Empty, "Error: No current version", false);
                return;
            }

            var currentVersionS = CurrentVersion.ToString(CultureInfo.InvariantCulture);
            var requiredVersionS = RequiredVersion.ToString(CultureInfo.InvariantCulture);
            // Only exact equality counts as up to date. A current version above or below the
            // required one both enable the button.
            if (CurrentVersion == RequiredVersion)
            {
                versionData.SendVersion(currentVersionS, requiredVersionS, "Up to date", false);
                return;
            }

            versionData.SendVersion(currentVersionS, requiredVersionS,
                String.Format(CultureInfo.InvariantCulture,
                    "Press and hold button to start update (refer to install notes)"), true);
        }

        /// <summary>
        /// Runs when the connection is lost. It restores the constructor's starting values, so a
        /// request made now fails the version checks in UpdateFirmware.
        /// </summary>
        internal override void SelectAddin()
        {
            HardwareVariant = ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Non020;
            CurrentVersion = 0;
            RequiredVersion = 0;

            versionData.SendVersion(String.Empty, String.Empty, "Error: Connection lost", false);
        }

        /// <summary>
        /// Returns the number on the second line of the variant's version file; the first line is
        /// skipped. For example, a second line of "23" gives 23. A file with only one line gives 0
        /// because ReadLine returns null. An empty or non-numeric second line makes Parse throw,
        /// which is logged and also gives 0.
        /// </summary>
        private uint ReadRequiredVersion()
        {
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                string versionFileName;
                if (!VersionFiles.TryGetValue(HardwareVariant, out versionFileName))
                {
                    Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, DspDisplayName + " unsupported sound card hardware variant: "
                        + HardwareVariant.ToDescription());
                    return 0;
                }

                var versionFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFolder, versionFileName);
                try
                {
                    using (var versionFile = new StreamReader(versionFilePath))
                    {
                        versionFile.ReadLine();
                        var versionString = versionFile.ReadLine();
                        if (versionString != null)
                        {
                            // uint.Parse uses the current culture and rejects signs that would
                            // make the value negative, so such files also end in the catch.
                            return uint.Parse(versionString);
                        }
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ReadRequiredVersions: file '{0}' failed with '{1}'", versionFilePath, e.Message);
                }
            }

            return 0;
        }
    }
}
