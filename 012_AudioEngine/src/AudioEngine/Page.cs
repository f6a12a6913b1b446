/*
 * Sets up firmware update for the external 051 cards. The constructor reads the required 051 and
 * twin versions from their version files into static properties and creates one ServerStream per
 * firmware regular. Only then does it subscribe to BlacklightStatusChanged, so status events find
 * both versions read and the ports built. Each event goes to the port it names, which hands it to
 * both card positions. LoadWindow returns every card to its default display.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

/*
    External 051 cards firmware update: controller
 */

namespace AudioEngine
{
    // Each external 051 card port is represented by a ServerStream
    internal class Page
    {
        /// <summary>
        /// Folder and file names under the executable directory. The first two and the next two
        /// form the 051 and twin version file paths read here. The .cdf names are the update files
        /// GroupTree joins with the same folders as FullFilePath.
        /// </summary>
        public const string urlList = "Firmware051";
        public const string cancelInitialized = "Firmware051_version.txt";
        public const string parentVersion = "Firmware051Twin";
        public const string childUrl = "Firmware051Twin_version.txt";
        public const string userDataID = "Firmware051.cdf";
        public const string categoryID = "Firmware051Twin.cdf";

        public Page(ContextSet context)
        {
            RequiredVersion051 = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, urlList, cancelInitialized));
            RequiredVersion051Twin = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, parentVersion, childUrl));

            int numPorts = AssignerRegularityHelper.NumRegulars(AssignerRegularity.Firmware);
            _ports = new ServerStream[numPorts];

            for (int blacklightPortIndex = 0; blacklightPortIndex < numPorts; ++blacklightPortIndex)
            {
                _ports[blacklightPortIndex] = new ServerStream(blacklightPortIndex);
            }

            context.BlacklightStatusChanged += BlacklightStatusChanged;
        }

        private static readonly SeverityTraceSource ControllerTrace =
            new SeverityTraceSource("External051CardFirmwareController", SourceLevels.Verbose, true, false);

        // Expected versions of the 051 firmware files
        public static uint RequiredVersion051 { get; private set; }
        /// <summary>
        /// Like RequiredVersion051, this is static but set by the instance constructor, so each new
        /// Page overwrites both values; GroupTree reads them through the class name.
        /// </summary>
        public static uint RequiredVersion051Twin { get; private set; }

#region Initialisation

        private void BlacklightStatusChanged(object sender, BlacklightStatusEventArgs e)
        {
            int blacklightPortIndex = e.BlacklightCardIndex;
            // An index at or beyond the port count is traced and the event is dropped.
            if (blacklightPortIndex < _ports.Length)
            {
                _ports[blacklightPortIndex].DetachBookmark(e);
            }
            else
            {
                ControllerTrace.TraceEvent(TraceEventType.Error, 0, @"External051CardFirmwareController - blacklight port index {0} out of range", blacklightPortIndex);
            }
        }
        #endregion Initialisation

#region Internal & Private
        private readonly ServerStream[] _ports;

        /// <summary>
        /// Read required version from version file for our source of update files.
        /// </summary>
        /// <param name="filePath">FullFilePath</param>
        /// <returns>Version of target firmware.</returns>
        private static uint ReadRequiredVersion(string filePath)
        {
            // Stays 0 when update file access is off, the file has fewer than two lines, or
            // reading or parsing fails; GroupTree shows 0 as a missing update file. A file whose
            // second line is 1234 yields 1234, whatever the first line holds.
            uint lastRevisionRead = 0;
            if (ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using (var sr = new StreamReader(filePath))
                    {
                        sr.ReadLine();  // Ignore the root version and only want to read revision information
                        var line = sr.ReadLine();
                        if (line != null)
                        {
                            lastRevisionRead = uint.Parse(line);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ControllerTrace.TraceEvent(TraceEventType.Error, 0, @"ReadRequiredVersion: file '{0}' failed with '{1}'", filePath, ex.Message);
                }
            }
            return lastRevisionRead;
        }

#endregion Internal & Private

#region Public API's
        internal void LoadWindow()
        {
            foreach (ServerStream port in _ports)
            {
                port.JoinAspect();
            }
        }
#endregion 
    }
}
