/*
 * Sets up firmware control for external cards. It reads the required versions of two firmware
 * images into static properties, creates one SymbolService per External regular, and routes each
 * Blacklight device status change to the port it names. SearchProject fans a refresh out to every
 * port. The static versions are shared by all instances and overwritten by each construction, so
 * readers see the values from the most recent constructor run.
 */
namespace AudioEngine
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.Blacklight;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
    using PRIRORA.UtilsLib;

    internal class NetworkStream
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("External051CardFirmwareController");

        /// <summary>
        /// Folder and version file of the first image; nextMessage and activeOutput are the
        /// matching folder and version file of the second image.
        /// </summary>
        public const string wrapperAvailable = "Firmware051";
        public const string nextHandler = "Firmware051_version.txt";
        public const string nextMessage = "Firmware051Twin";
        public const string activeOutput = "Firmware051Twin_version.txt";
        public const string childContainer = "Firmware051.cdf";
        public const string currentPropStore = "Firmware051Twin.cdf";

        /// <summary>
        /// Indexed by Blacklight port index, from 0 up to the number of External regulars minus
        /// one.
        /// </summary>
        private readonly SymbolService[] ports;

        private static uint requiredVersion051;

        private static uint requiredVersion051Twin;

        public NetworkStream(DomainService domainService)
        {
            // Both versions are read before the ports exist and before the event is subscribed, so
            // any status change handled later already sees them.
            RequiredVersion051 = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, wrapperAvailable, nextHandler));
            RequiredVersion051Twin = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, nextMessage, activeOutput));

            var numPorts = AssignerRegularityHelper.NumRegulars(AssignerRegularity.External);

            this.ports = new SymbolService[numPorts];
            for (var i = 0; i < numPorts; ++i)
            {
                this.ports[i] = new SymbolService(i);
            }

            // From here on the event source holds this instance through the handler.
            domainService.BlacklightDeviceStatusChanged += this.OnBlacklightDeviceStatusChanged;
        }

        /// <summary>
        /// Gets or sets the required version number of the first 051 firmware image
        /// </summary>
        public static uint RequiredVersion051
        {
            get
            {
                return requiredVersion051;
            }

            private set
            {
                requiredVersion051 = value;
            }
        }

        /// <summary>
        /// Gets or sets the required version number of the second 051 firmware image
        /// </summary>
        public static uint RequiredVersion051Twin
        {
            get
            {
                return requiredVersion051Twin;
            }

            private set
            {
                requiredVersion051Twin = value;
            }
        }

        /// <summary>
        /// Calls the update functions of every Blacklight port
        /// </summary>
        internal void SearchProject()
        {
            // Ports are visited in index order, each refreshing both of its image functions.
            foreach (var x in this.ports)
            {
                x.AttachDialog();
            }
        }

        /// <summary>
        /// Event handler for the Blacklight Device Status Event
        /// </summary>
        /// <param name="sender">The blacklight event sender.</param>
        /// <param name="e">The blacklight event args.</param>
        private void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs e)
        {
            var portNum = e.BlacklightDeviceStatus.BlacklightPortIndex;

            // Only indexes below the port count are forwarded. For example, with 4 ports an index
            // of 4 is traced as out of range and dropped.
            if (portNum < this.ports.Length)
            {
                this.ports[portNum].DeleteStore(e.BlacklightDeviceStatus);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "External051CardFirmwareController - blacklight port index {0} out of range", portNum);
            }
        }


        /// <summary>
        /// Load the required firmware version from a version file
        /// </summary>
        /// <returns>required firmware version, or 0 if not available</returns>
        private static uint ReadRequiredVersion(string versionFile)
        {
            // Also returned when update files are not accessible, the file is missing, it has
            // fewer than two lines, or its second line fails to parse.
            uint requiredVersion = 0;

            if (ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using (var versionStream = new StreamReader(versionFile))
                    {
                        // Line one is skipped; the version is taken from line two.
                        versionStream.ReadLine();
                        var firstVersion = versionStream.ReadLine();
                        if (firstVersion != null)
                        {
                            // Read The firmware version
                            requiredVersion = uint.Parse(firstVersion);
                        }
                    }

                }
                catch (Exception x)
                {
                    // The failure is only logged; the caller gets 0.
                    trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", versionFile, x.Message);
                }
            }

            return requiredVersion;
        }
    }
}
