/*
 * Loads the required firmware versions for single and twin 051 cards from version files next to
 * the executable and exposes them statically for the per-slot trackers. It creates one
 * StoreService per Blacklight port index. Each device status event is routed to the manager for
 * its port, which passes it to both card slots. ExtractBuilder resets every slot on every port.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Reads the required external 051 card firmware versions and passes Blacklight device status
    /// changes on to the card managers of each port.
    /// </summary>
    internal class DriveToken
    {
        /// <summary>
        /// Directory and file names that are combined with the executable directory. OptionsLoader
        /// also uses them to build the firmware file path for the update.
        /// </summary>
        public const string firmware051Dir = "Firmware051";
        public const string firmware051VersionFileName = "Firmware051_version.txt";
        public const string firmware051TwinDir = "Firmware051Twin";
        public const string firmware051TwinVersionFileName = "Firmware051Twin_version.txt";
        public const string firmwareFileName = "Firmware051.cdf";
        public const string firmware051TwinFileName = "Firmware051Twin.cdf";

        private static readonly SeverityTraceSource dspTrace = new SeverityTraceSource(
                                                                                            "External051CardFirmwareController");

        /// <summary>
        /// Required versions as read from the firmware version files.
        /// </summary>
        private static uint requiredVersion051;
        private static uint requiredVersion051Twin;

        private readonly StoreService[] statusManager;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parentCard">Source of Blacklight device status changes.</param>
        public DriveToken(SolutionService parentCard)
        {
            // Both statics are rewritten each time an instance is constructed, and either stays 0
            // when its file cannot be read.
            RequiredVersion051 =
               ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, firmware051Dir, firmware051VersionFileName));
            RequiredVersion051Twin =
               ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, firmware051TwinDir, firmware051TwinVersionFileName));


            // One manager per port index, so the array index equals the port index used in the
            // event handler.
            int deviceCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.BlacklightPortIndex);
            statusManager = new StoreService[deviceCount];
            for (int i = 0; i < deviceCount; i++)
            {
                statusManager[i] = new StoreService(i);
            }

            // Subscribed only after the array is filled, so an event cannot reach a partially
            // built array.
            parentCard.BlacklightDeviceStatusChanged += OnBlacklightDeviceStatusChanged;
        }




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

        internal void ExtractBuilder()
        {
            foreach (StoreService fw in statusManager)
            {
                fw.InsertXmlFile();
            }
        }


        private void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs e)
        {
            int blacklightIndex = e.BlacklightDeviceStatus.BlacklightPortIndex;
            // Indices at or past the end of the array are traced as errors, and the status is
            // dropped.
            if (blacklightIndex < statusManager.Length)
            {
                statusManager[blacklightIndex].EnableQueue(e.BlacklightDeviceStatus);
            }
            else
            {
                dspTrace.TraceEvent(TraceEventType.Error, 0, "External051CardFirmwareController - blacklight port index {0} out of range", blacklightIndex);
            }
        }




        /// <summary>
        /// Returns 0 when update files are not accessible, when the file has fewer than two lines,
        /// or when opening or parsing fails. Failures are traced rather than thrown.
        /// </summary>
        private static uint ReadRequiredVersion(string versionFile)
        {
            uint requiredVersion = 0x00000000;
            if (ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using (StreamReader reader = new StreamReader(versionFile))
                    {
                        // The first line is read and discarded; only the second line holds the
                        // version, so a second line of "4102" yields 4102.
                        reader.ReadLine();
                        string firmwareVersion = reader.ReadLine();
                        if (firmwareVersion != null)
                            requiredVersion = uint.Parse(firmwareVersion);
                    }
                }
                catch (Exception e)
                {
                    dspTrace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", versionFile, e.Message);
                }
            }

            return requiredVersion;
        }





    }
}
