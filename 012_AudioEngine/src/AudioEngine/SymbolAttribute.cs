namespace AudioEngine
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioEngineLib.IO;
    using PRIRORA.Blacklight;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;


    /// <summary>
    /// Class to manage firmware version for the card
    /// </summary>
    internal class SymbolAttribute
    {
        /// <summary>
        /// IP Type for this card
        /// </summary>
        public const string parentName = "Firmware151";

        /// <summary>
        /// TXT version file for this card or dsp part
        /// </summary>
        public const string lastSyncObject = "Firmware151_version.txt";

        /// <summary>
        /// BIN version file for this card or dsp part
        /// </summary>
        public const string nextWrapper = "Firmware151.pof";

        /// <summary>
        /// TXT version file for dante on this card or dsp part
        /// </summary>
        public const string containerSet = "Firmware151Dante_version.txt";

        /// <summary>
        /// BIN version file for dante on this card or dsp part
        /// </summary>
        public const string previousNode = "Firmware151Dante.dnt";

        /// <summary>
        /// Tracing for this class
        /// </summary>
        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource("External151CardFirmwareController", SourceLevels.Verbose, true);

        /// <summary>
        /// Static, so every instance and every port shares the one required version read from file.
        /// </summary>
        private static uint requiredVersion;

        /// <summary>
        /// Card firmware version controllers, one for each pluggable port on the card
        /// The index corresponds to the port's index
        /// </summary>
        private readonly PageEditor[] controllers;

        /// <summary>
        /// Initializes a new instance of the SymbolAttribute class.
        /// </summary>
        /// <param name="statusHandler">The source of blacklight status changes.</param>
        public SymbolAttribute(BlacklightStatusPushHandler statusHandler)
        {
            // Read once per construction, and every port controller is then compared against this
            // value.
            RequiredVersion = ReadRequiredVersion();

            // One controller is made per possible port, so the array index equals the port index
            // used by status events.
            var maxPortsPerCard = AssignerRegularityHelper.NumRegulars(AssignerRegularity.RegularlyPerCard);
            controllers = new PageEditor[maxPortsPerCard];

            for (var i = 0; i < maxPortsPerCard; i++)
            {
                controllers[i] = new PageEditor(i);
            }

            /* Connect to blacklight status changed */
            statusHandler.BlacklightStatusChanged += OnBlacklightStatusChanged;
        }

        /// <summary>
        /// The minimum defined card firmware Version number
        /// (Versions below this will generate a mismatch warning.
        /// </summary>
        public static uint RequiredVersion
        {
            get => requiredVersion;
            private set => requiredVersion = value;
        }

        /// <summary>
        /// Respond to Blacklight recommended
        /// The index of where the blacklight information is stored in the list of port controllers in propertyController corresponds to the blacklight card index
        /// </summary>
        /// <param name="sender">
        /// not used.
        /// </param>
        /// <param name="e">
        /// Event arugments
        /// </param>
        private void OnBlacklightStatusChanged(object sender, BlacklightStatusEventArgs e)
        {
            var cardIndex = e.BlacklightCardIndex;
            // Indices past the array are traced instead of thrown, so one bad event does not stop
            // later status updates.
            if (cardIndex < controllers.Length)
            {
                controllers[cardIndex].RebuildOutline(e);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "External151CardFirmwareController - blacklight card index {0} out of range", cardIndex);
            }
        } // func BlacklightStatusChanged

        /// <summary>
        /// Read the required firmware version from the card's version text file
        /// </summary>
        /// <returns>
        /// Required card firmmware version
        /// </returns>
        private static uint ReadRequiredVersion()
        {
            // Zero stands for "no required version" and is returned when update files are not
            // accessed or cannot be read.
            uint version = 0U;
            if (ProcessUtil.AccessUpdateFiles)
            {
                var versionFile = Path.Combine(ProcessUtil.ExecutableDirectory, parentName, lastSyncObject);

                try
                {
                    using (var fs = new StreamReader(versionFile))
                    {
                        // The first line of the file holds the build ID and the second holds the
                        // version, so the first line is skipped.
                        fs.ReadLine(); // ignore build ID
                        var compatibleVersion = fs.ReadLine();
                        // A file with only one line leaves the version at zero instead of failing.
                        if (compatibleVersion != null)
                        {
                            // A line that is not a valid unsigned number throws here and ends in
                            // the catch, which resets the version to zero.
                            version = uint.Parse(compatibleVersion);
                        }
                    }
                }
                catch (Exception e)
                {
                    trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "ReadRequiredVersion: file '{0}' failed with '{1}'",
                        versionFile,
                        e.Message);
                    // Any failure to open, read or parse the file gives zero rather than a partly
                    // read value.
                    version = 0U;
                }
            }

            return version;
        } // func ReadRequiredVersion

        internal void SearchStream()
        {
            foreach (var p in controllers)
            {
                // Passes the call on to every port controller, including ports that never got a
                // status event.
                p.DetachMethod();
            }
        }
    } // Controllers.VersionController

}
