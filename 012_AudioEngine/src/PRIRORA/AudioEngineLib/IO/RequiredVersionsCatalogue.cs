/*
 * Holds the firmware version each card component is required to have. These versions are read once
 * from version files when the catalogue is created. On the live family, every path in the table is
 * read through ReadRequiredVersion; otherwise the table stays empty. Zero stands for an unknown
 * version, both for unreadable files and for callers comparing installed versions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib.IO
{
    public class RequiredVersionsCatalogue
    {
        public const int UnknownVersion = 0;

        public const string FirmwareVersionFile023Local = "\\Firmware023\\Firmware023Local_version.txt";

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("RequiredVersionsCatalogue");
      
        /// <summary>
        /// One version file per component. The relative paths are resolved through
        /// UpdateFileAccess.BuildFilePath when read.
        /// </summary>
        private static readonly Dictionary<VersionedComponent, string> VersionFilePaths =
            new Dictionary<VersionedComponent, string>
            {
                { VersionedComponent.Card023Local, FirmwareVersionFile023Local },
                { VersionedComponent.Card023External,   "\\Firmware023\\Firmware023External_version.txt" },
                { VersionedComponent.Card023Lattice,        "\\Firmware023Lattice\\Firmware023Lattice_version.txt" },
                { VersionedComponent.Card041,                "\\Firmware041\\Firmware041_version.txt" },
                { VersionedComponent.Card041Lattice, "\\Firmware041Lattice\\Firmware041Lattice_version.txt" },
                { VersionedComponent.Card053,                "\\Firmware053\\Firmware053_version.txt" },
                { VersionedComponent.Card053Lattice, "\\Firmware053Lattice\\Firmware053Lattice_version.txt" },
            };

        private readonly Dictionary<VersionedComponent, int> requiredVersions;

        public RequiredVersionsCatalogue()
        {
            // Outside the live family the dictionary is empty, so GetRequiredVersion throws for
            // every component.
            if (Options.Options.IsLiveFamily)
                requiredVersions = VersionFilePaths.ToDictionary(
                    entry => entry.Key,
                    entry => ReadRequiredVersion(entry.Value));
            else
                requiredVersions = new Dictionary<VersionedComponent, int>();
        }

        public int GetRequiredVersion(VersionedComponent versionedComponent)
        {
            if (!requiredVersions.ContainsKey(versionedComponent))
                throw new ArgumentOutOfRangeException("versionedComponent");

            return requiredVersions[versionedComponent];
        }

        private static int ReadRequiredVersion(string versionFile)
        {
            // Unless update file access is true, every component reads as UnknownVersion without
            // touching the disk.
            if (ProcessUtil.AccessUpdateFiles == true)
            {
                string parsedPath = UpdateFileAccess.BuildFilePath(versionFile);

                try
                {
                    using (StreamReader streamReader = new StreamReader(parsedPath))
                    {
                        // The first line is skipped and the second holds the version, so a second
                        // line of 1234 yields 1234. A file with only one line yields
                        // UnknownVersion.
                        streamReader.ReadLine();

                        string requiredVersion = streamReader.ReadLine();
                        return requiredVersion != null ? int.Parse(requiredVersion) : UnknownVersion;
                    }
                }
                catch (Exception exception)
                {
                    // A missing file or a non-numeric second line ends up here and falls through
                    // to UnknownVersion.
                    Trace.TraceEvent(TraceEventType.Error, UnknownVersion,
                        "ReadRequiredVersion: file '{0}' failed with '{1}'",
                        parsedPath,
                        exception.Message);
                }
            }

            return UnknownVersion; // indiciates a missing version file or a failure to read the file
        }

    }
}
