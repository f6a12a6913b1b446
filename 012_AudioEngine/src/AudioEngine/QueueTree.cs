/*
 * Owns the 051 card firmware controllers for every port and routes device status changes to them.
 * The constructor first loads the required single and twin versions into static properties, which
 * each ContextEditor reads when it handles a status. It then creates one ActivatorTree per port
 * and subscribes to the device monitor. Each status event goes to the tree for its port index, and
 * ClearView resets every card on every port.
 */
using System;
using System.IO;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using System.Diagnostics;

namespace AudioEngine
{
    /// <summary>
    /// Holds the code to control updates to 051, 051Twin cards.
    /// 
    /// NOTES
    /// The 051Twin has two 051 cards on one board.
    /// 
    /// </summary>
    class QueueTree
    {

        public const string FirmwareFolder = "Firmware051";
        /// <summary>
        /// Version files sit beside the firmware in each folder and hold the version on their
        /// second line.
        /// </summary>
        public const string RequiredVersionFile = "Firmware051_version.txt";
        public const string FirmwareTwinFolder = "Firmware051Twin";
        public const string RequiredVersionTwinFile = "Firmware051Twin_version.txt";
        public const string FirmwareFileName = "Firmware051.cdf";
        public const string FirmwareFileNameTwin = "Firmware051Twin.cdf";
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("External051CardFirmwareController");
        /// <summary>
        /// Static, so constructing another controller overwrites the values every card sees.
        /// </summary>
        private static uint requiredVersion051;
        private static uint requiredVersion051Twin;
        private readonly ActivatorTree[] externalFirmwareCards;

        public QueueTree(QueueSerializer deviceMonitor)
        {
            // Loaded before the subscription, so the first status event already compares against
            // the file versions.
            RequiredVersion051 = ReadRequiredVersion(Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareFolder, RequiredVersionFile));
            RequiredVersion051Twin = ReadRequiredVersion(Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareTwinFolder, RequiredVersionTwinFile));

            // One tree per regular of External051CardFirmware; status for a higher port index is
            // logged and dropped.
            int portCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.External051CardFirmware);
            externalFirmwareCards = new ActivatorTree[portCount];

            for (int portIndex = 0; portIndex < portCount; portIndex++)
            {
                externalFirmwareCards[portIndex] = new ActivatorTree(portIndex);
            }

            deviceMonitor.BlacklightDeviceStatusChanged += HandleBlacklightDeviceStatusChanged;
        } // QueueTree

        public static uint RequiredVersion051
        {
            get { return requiredVersion051; }
            private set { requiredVersion051 = value; }
        }

        public static uint RequiredVersion051Twin
        {
            get { return requiredVersion051Twin; }
            private set { requiredVersion051Twin = value; }
        }

        internal void ClearView()
        {
            foreach (ActivatorTree externalUpdCard in externalFirmwareCards)
            {
                externalUpdCard.FreeCondition();
            } // foreach
        }

        private void HandleBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs args)
        {
            PriroraAssert.Assert(args != null, "BlacklightDeviceStatusEventArgs args is null.");
            int blacklightIndex = args.BlacklightDeviceStatus.BlacklightPortIndex;

            // Check if current blacklight port index is out of range, for instance if the number of 051 cards is more than AssignerRegularity.External051CardFirmware index size.
            if (blacklightIndex < externalFirmwareCards.Length)
            {
                externalFirmwareCards[blacklightIndex].BuildAssistant(args.BlacklightDeviceStatus);
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "External051CardFirmwareController - blacklight port index {0} out of range", blacklightIndex);
            }
        } // HandleBlacklightDeviceStatusChanged

        /// <summary>
        /// Returns 0 when file access is off, the file cannot be opened, it has fewer than two
        /// lines, or the second line does not parse as a uint; all exceptions are logged and
        /// swallowed. A file whose second line is "42" yields 42.
        /// </summary>
        private static uint ReadRequiredVersion(string filePath)
        {
            uint requiredVersion = 0u;

            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using (StreamReader reader = new StreamReader(filePath))
                    {
                        // The first line is skipped without being checked.
                        reader.ReadLine();
                        string versionLine = reader.ReadLine();
                        if (versionLine != null)
                        {
                            // uint.Parse uses the current culture and accepts surrounding
                            // whitespace; it throws on negative or too-large values, which the
                            // catch turns into 0.
                            requiredVersion = uint.Parse(versionLine);
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", filePath, e.Message);
                }
            } // if
            return requiredVersion;
        } // ReadRequiredVersion

    }
}
