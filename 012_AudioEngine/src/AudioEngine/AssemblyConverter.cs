/*
 * Reads the required firmware version of each versioned component once, when the type is first
 * used, and serves it through LoadControl. When Options.IsLiveFamily is true, each entry of
 * versionFiles becomes a component-to-version pair: GetComponent supplies the key and
 * GetRequiredVersion reads the file through ReadRequiredVersion. Otherwise the table stays empty.
 * A version of 0 stands for a file that was not read or could not be parsed. LoadControl throws
 * for any component missing from the table, so on a non-live family every lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    ///     Manages loading of required firmware version data
    /// </summary>
    public static class AssemblyConverter
    {
        public const int urlList = 0;

        /// <summary>
        /// Used only to log failures when reading a version file.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RequiredVersionsCatalogue", true);

        /// <summary>
        ///     Where to look for required version data
        /// </summary>
        private static readonly Dictionary<StreamSite, string> versionFiles = new Dictionary<StreamSite, string>
        {
            {StreamSite.urlList, @"\Firmware023\Firmware023_version.txt"},
            {StreamSite.cancelInitialized, @"\Firmware041\Firmware041_version.txt"},
            {StreamSite.parentVersion, @"\Firmware053\Firmware053_version.txt"}
        };

        /// <summary>
        ///     Maps a versioned component to its required version
        /// </summary>
        private static readonly Dictionary<StreamSite, int> requiredVersions;


        static AssemblyConverter()
        {
            // Keys come from versionFiles, which is itself a dictionary, so ToDictionary cannot
            // meet a duplicate key.
            requiredVersions = (Options.Options.IsLiveFamily ? versionFiles.ToDictionary(GetComponent, GetRequiredVersion) : new Dictionary<StreamSite, int>());
        }


        public static int LoadControl(StreamSite versionedComponent)
        {
            // On a non-live family the table is empty, so this check throws for every component.
            if (!requiredVersions.ContainsKey(versionedComponent))
            {
                throw new ArgumentOutOfRangeException("versionedComponent");
            }
            return requiredVersions[versionedComponent];
        }

        /// <summary>
        ///     Read the version from the given version file
        /// </summary>
        /// <param name="fileName">Filename of version file</param>
        /// <returns>version</returns>
        private static int ReadRequiredVersion(string fileName)
        {
            // When update file access is off, no file is opened and the method falls through to
            // return 0.
            if (ProcessUtil.AccessUpdateFiles)
            {
                var firmwareVersionFile = StreamType.ConnectWindow(fileName);
                try
                {
                    using (var stream = new StreamReader(firmwareVersionFile))
                    {
                        // this is to handle the % that was added to the 041 firmware file
                        stream.ReadLine();

                        // The version is on the second line. A file with fewer than two lines
                        // yields null here, and the result is 0.
                        var versionString = stream.ReadLine();

                        // Non-numeric text makes int.Parse throw FormatException. The catch below
                        // logs it, and the method returns 0.
                        return (versionString != null) ? int.Parse(versionString) : 0;
                    }
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", firmwareVersionFile, ex.Message);
                }
            }

            // 0 is the shared "no version" result. EditorTable.BuildVersionData reports it as a
            // missing update file.
            return 0;
        }

        private static StreamSite GetComponent(KeyValuePair<StreamSite, string> entry)
        {
            return entry.Key;
        }

        private static int GetRequiredVersion(KeyValuePair<StreamSite, string> entry)
        {
            return ReadRequiredVersion(entry.Value);
        }
    }
}
