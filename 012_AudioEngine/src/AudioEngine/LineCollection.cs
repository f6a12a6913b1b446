using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.Blacklight;
using PRIRORA.TalbeVik;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Collection of blacklight port firmware management model objects.
    /// </summary>
    internal class LineCollection
    {
        #region File Names
        public const string RequiredVersionFileName = "Firmware151";
        /// <summary>
        /// Both the version file and the firmware file live in a folder named after
        /// RequiredVersionFileName under the executable directory.
        /// </summary>
        public const string RequiredVersionFileNameBuffers = RequiredVersionFileName + "_version.txt";
        public const string FirmwareFilename = RequiredVersionFileName + ".pof";
        public const string SoftwareBliiBridgeFilename = "DanteSoftware151_Live_BLIIBridge_version.txt";
        public const string SoftwareBliiBridgeFilenameBuffer = "DanteSoftware151_Live_BLIIBridge.dnt";
        public const string SoftwareXlightBridgeFilename = "DanteSoftware151_Live_XLightBridge_version.txt";
        public const string SoftwareXlightBridgeFilenameBuffer = "DanteSoftware151_Live_XLightBridge.dnt";
        public const string SoftwareNonSrcFilename = "DanteSoftware151_SysT_NonSRC_version.txt";
        public const string SoftwareNonSrcFilenameBuffer = "DanteSoftware151_SysT_NonSRC.dnt";
        public const string SoftwareSrcFilename = "DanteSoftware151_SysT_SRC_version.txt";
        public const string SoftwareSrcFilenameBuffer = "DanteSoftware151_SysT_SRC.dnt";
        #endregion

        /// <summary>
        /// Stores the required version.
        /// </summary>
        private static uint requiredVersion;

        /// <summary>
        /// The list of blacklight port firmware management models.
        /// </summary>
        private readonly MenuProvider[] cardModels;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="selectionStream">The stream tap for device notifications</param>
        public LineCollection(SelectionStream selectionStream)
        {
            // Read once at construction and never reread; the models built below compare against
            // this value.
            RequiredVersion = ReadRequiredVersion();
            var blacklightPortCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.BlacklightPort);
            cardModels = new MenuProvider[blacklightPortCount];
            for (var blacklightPortIndex = 0; blacklightPortIndex < blacklightPortCount; blacklightPortIndex++)
            {
                // The array index equals the port index, which the status handler relies on to
                // route events.
                cardModels[blacklightPortIndex] = new MenuProvider(blacklightPortIndex);    // base 0 blacklight port index
            }
            // Subscribed last so that no event can reach a model that has not been created yet.
            selectionStream.BlacklightDeviceStatusChanged += OnBlacklightDeviceStatusChanged;
        }

        #region Trace and Debug

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("External151CardFirmwareController", SourceLevels.Verbose);

        /// <summary>
        /// Gets the required version.
        /// </summary>
        public static uint RequiredVersion
        {
            get { return requiredVersion; }
            private set { requiredVersion = value; }
        }

        #endregion

        /// <summary>
        /// Handles device status change events from Blacklight and passes them to the model
        /// for the card's port.
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The event arguments</param>
        private void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs e)
        {
            var deviceStatus = e.BlacklightDeviceStatus;
            var blacklightPortIndex = (int)deviceStatus.BlacklightPortIndex;
            // Only the upper bound is checked. A negative value would need a BlacklightPortIndex
            // that goes negative when cast to int.
            if (blacklightPortIndex < cardModels.Length)
            {
                cardModels[blacklightPortIndex].DisconnectBitmap(deviceStatus);
            }
            else
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "External151CardFirmwareController - blacklight card index {0} out of range", blacklightPortIndex);
            }
        }

        /// <summary>
        /// Reads the required version out of the update file, if present.
        /// </summary>
        /// <returns>The required version, or zero if not able to read required version</returns>
        private static uint ReadRequiredVersion()
        {
            var ver = 0u;
            // With update file access off, no file is read and zero is returned, which downstream
            // is shown as a missing update file.
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                var fileName = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, RequiredVersionFileName, RequiredVersionFileNameBuffers);
                try
                {
                    using (var sr = new StreamReader(fileName))
                    {
                        // The first line of the version file is skipped; the required version is
                        // taken from the second line only.
                        sr.ReadLine();
                        var verStr = sr.ReadLine();
                        // A file with fewer than two lines leaves the version at zero.
                        if (verStr != null)
                        {
                            ver = uint.Parse(verStr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", fileName, ex.Message);
                    // Any read or parse failure, such as a missing file or non-numeric text, gives
                    // zero rather than propagating.
                    ver = 0;
                }
            }
            return ver;
        }

        /// <summary>
        /// Resets every port's published version to the "no current version" placeholder.
        /// </summary>
        internal void ReduceAddin()
        {
            foreach (MenuProvider cardModel in cardModels)
            {
                cardModel.AllocateBookmark();
            }
        }
    }
}
