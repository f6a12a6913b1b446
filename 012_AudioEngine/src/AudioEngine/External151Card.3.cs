/*
 * Shows, for each port index, the version of the 151 card reported in the device status and
 * whether it matches the required version. DockingPaneDesigner reads the required version from the
 * Firmware151 version file into a static property, makes one TextFileSerializer per port, and
 * subscribes ViewPath to the controller's timerMap event. ViewPath routes each status by its port
 * index to that port's serializer. The serializer's RemoveDrive builds a label from the device
 * type and pushes a row through its ConnectionScope, clears the row for NONE, SINGLE and TWIN, and
 * leaves it alone otherwise.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#pragma warning disable 1692
#pragma warning disable 1591
#pragma warning disable 649

namespace AudioEngine
{
#region Classes
    /// <summary>
    /// One per port index. There is no split into halves, and only LowerVer is read from the
    /// status.
    /// </summary>
    internal class TextFileSerializer
    {
        private readonly ConnectionScope _Display;
        private readonly int _BlacklightPortIndex;
        private uint _CurrentVersion;
        private static readonly SeverityTraceSource _Log = new SeverityTraceSource("External151Card");

        /// <summary>
        /// The index is set before the two objects are given this serializer, and _Display before
        /// ShowTreeNode uses it.
        /// </summary>
        public TextFileSerializer(int blacklightPortIndex)
        {
            _BlacklightPortIndex = blacklightPortIndex;

            _Display = new ConnectionScope(this); 
            // Not kept in a field. It only receives this serializer.
            new CommandCollection(this);
            ShowTreeNode();
        }

        public uint CurrentVersion
        {
            get { return _CurrentVersion; }
            private set { _CurrentVersion = value; }
        }

        public int BlacklightPortIndex
        {
            get { return _BlacklightPortIndex; }
        }

        /// <summary>
        /// Uses the same version rule as the 051 card, with its own update text. For example,
        /// current 4 and required 4 give "Up to date" and false, and current 3 with required 4
        /// gives the update text and true.
        /// </summary>
        public void AddSelection(string name, uint currentVersion, uint requiredVersion)
        {
            CurrentVersion = currentVersion;
            // Special hack: if the client's firmware is not available then the host file has version 0.
            // Show the special error message in this case.
            if (requiredVersion == 0)
            {
                _Display.RebuildDatabaseAndClearServer(name, CurrentVersion, requiredVersion,
                                                      "Error: Missing update file", false);
                return;
            }

            if (CurrentVersion == requiredVersion)
            {
                _Display.RebuildDatabaseAndClearServer(name, CurrentVersion, requiredVersion, "Up to date", false);
            }
            else
            {
                _Display.RebuildDatabaseAndClearServer(name, CurrentVersion, requiredVersion,
                                                     "Update required (refer to install notes)", true);
            }
        }

        /// <summary>
        /// Resets this port's row through ConnectionScope.
        /// </summary>
        internal void ShowTreeNode()
        {
            _Display.AllocateActionAndClearServer();
        }

        /// <summary>
        /// A null type does nothing, so the display keeps whatever it last showed. NONE, SINGLE and
        /// TWIN clear the row, and SINGLE and TWIN are logged first. The six listed types build a
        /// label and show a row. Any other enum value also leaves the display unchanged.
        /// </summary>
        public void RemoveDrive(FileConverter connection)
        {
            var blacklightDeviceType = connection.ResolvePartition;

            if (blacklightDeviceType != null)
            {
                switch (blacklightDeviceType.Value)
                {
                    case BlacklightDeviceType.NONE:
                        // no card installed
                        ShowTreeNode();
                        break;
                    case BlacklightDeviceType.SINGLE:
                        _Log.TraceEvent(TraceEventType.Information, 0,
                                         "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Single");
                        ShowTreeNode();
                        break;
                    case BlacklightDeviceType.TWIN:
                        _Log.TraceEvent(TraceEventType.Information, 0,
                                         "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Twin");
                        ShowTreeNode();
                        break;    
                    case BlacklightDeviceType.DanteHardwareController:
                    case BlacklightDeviceType.DanteHardwareControllerSRCPassthrough:
                    case BlacklightDeviceType.MADIConcentratorMetadata:
                    case BlacklightDeviceType.BLIIXLMADIConcentratorMetadata:
                    case BlacklightDeviceType.MADIConcentratorMetadataConcentrator:
                    case BlacklightDeviceType.BLIIXLMADIConcentratorMetadataConcentrator:
                        // The reported lower version is offset by 0x8000 before the comparison.
                        // For example, 0x8003 becomes 3, which is then compared with the required
                        // version.
                        uint currentVersion = connection.LowerVer - 0x8000;

                        StringBuilder sb = new StringBuilder();
                        AllocateXmlFile(blacklightDeviceType, sb);
                        // The label ends with the regular number for this port; for example,
                        // "ZenleLin 151 Card " followed by that number.
                        sb.Append(AssignerRegularityHelper.ToRegular(
                            AssignerRegularity.NTGDirectBlacklightCardExtraRegularity,
                            BlacklightPortIndex));

                        // All six types compare against the same static required version.
                        AddSelection(sb.ToString(), currentVersion, DockingPaneDesigner.RequiredVersion);
                        break;
                }
            }
        }

        /// <summary>
        /// Appends the label prefix. The two metadata types that are not concentrators each get
        /// their own name, and every other type gets the default prefix. Each prefix ends in a
        /// space so that the regular number appended next is separated from it.
        /// </summary>
        private static void AllocateXmlFile(BlacklightDeviceType? blacklightDeviceType, StringBuilder sb)
        {
            // RemoveDrive calls this only after checking for null, so the assert holds on that
            // path.
            PriroraAssert.Assert(blacklightDeviceType != null);

            switch (blacklightDeviceType)
            {
                case BlacklightDeviceType.BLIIXLMADIConcentratorMetadata:
                    sb.Append("BLII Bridge 151 Card ");
                    break;
                case BlacklightDeviceType.MADIConcentratorMetadata:
                    sb.Append("X-Light Bridge 151 Card ");
                    break;
                default:
                    sb.Append("ZenleLin 151 Card ");
                    break;
            }
        }
    }

    /// <summary>
    ///     External151CardFirmwareController
    /// </summary>
    /// <remarks>
    ///     Class later adapted to cover both external (non Blacklight hosting) and Blacklight-hosting 151 cards
    /// </remarks>
    internal class DockingPaneDesigner
    {
    #region Constants

        /// <summary>
        /// Names under the executable directory. CloseFile uses the Firmware151 directory and
        /// version-file names.
        /// </summary>
        public const string cFirmwareMetadataBridgeBaseName = "Firmware151";
        public const string cFirmwareMetadataBridgeVersionFileName = "Firmware151_version.txt";
        public const string cFirmwareMetadataBridgeFile1Name = "Firmware151.pof";

        public const string cFirmwareZenleLinHostedLiveBaseName = "DanteSoftware151_Live_version.txt";
        public const string cFirmwareZenleLinHostedLiveFile1Name = "DanteSoftware151_Live.dnt";

        public const string cFirmwareZenleLinHostedSysTConcat0NonSRCBaseName = "DanteSoftware151_SysT_NonSRC_version.txt"; 
        public const string cFirmwareZenleLinHostedSysTConcat0NonSRCFile1Name = "DanteSoftware151_SysT_NonSRC.dnt";

        public const string cFirmwareZenleLinHostedSysTConcat1SRCBaseName = "DanteSoftware151_SysT_SRC_version.txt"; 
        public const string cFirmwareZenleLinHostedSysTConcat1SRCFile1Name = "DanteSoftware151_SysT_SRC.dnt";

        #endregion

        #region Fields

        /// <summary>
        /// Shared by all serializers and read in RemoveDrive. Each new DockingPaneDesigner
        /// overwrites it.
        /// </summary>
        private static uint sRequiredVersion;
        /// <summary>
        /// Indexed by port index, so a status's port index selects its serializer directly.
        /// </summary>
        private readonly TextFileSerializer[] _ExternalCards;

        #endregion

        #region Construction

        /// <summary>
        ///     Reads the required firmware version and creates the card controllers for each Blacklight port.
        /// </summary>
        public DockingPaneDesigner(PartitionInvoker controller)
        {
            // Read the required version from the firmware version file
            RequiredVersion = CloseFile();

            // One serializer per regular, created from 0 upward.
            int cardCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.NTGDirectBlacklightCardExtraRegularity);
            _ExternalCards = new TextFileSerializer[cardCount];

            for (int cardIndex = 0; cardIndex < cardCount; cardIndex++)
            {
                _ExternalCards[cardIndex] = new TextFileSerializer(cardIndex);
            }

            // Subscribed last, after the required version is read and the array is filled, because
            // the handler relies on both.
            controller.timerMap += ViewPath;
        }
        #endregion
        /// <summary>
        /// A static field, so it is ready before any instance method logs, even though it is
        /// declared after the constructor.
        /// </summary>
        private static readonly SeverityTraceSource _Log = new SeverityTraceSource("External151CardFirmwareController", SourceLevels.Verbose);

        #region Public Properties

        public static uint RequiredVersion
        {
            get { return sRequiredVersion; }
            private set { sRequiredVersion = value; }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The sender argument is ignored. With 4 ports, an index of 4 or more is logged and the
        /// status is dropped.
        /// </summary>
        private void ViewPath(object blacklightPortIndex, DeviceList e)
        {
            FileConverter blacklightDeviceStatus = e.BlacklightDeviceStatus;

            int blacklightCardIndex = blacklightDeviceStatus.BlacklightPortIndex;

            if (blacklightCardIndex < _ExternalCards.Length)
            {
                _ExternalCards[blacklightCardIndex].RemoveDrive(blacklightDeviceStatus);
            }
            else
            {
                _Log.TraceEvent(TraceEventType.Error,
                    0,
                    string.Format("External151CardFirmwareController - blacklight card index {0} out of range",
                        blacklightCardIndex));
            }
        }

        /// <summary>
        /// Returns the number on the second line of the version file. It returns 0 when update
        /// files are not accessible, when the file has fewer than two lines, or when reading or
        /// parsing throws, and in that last case the error is logged.
        /// </summary>
        private static uint CloseFile()
        {
            uint result = 0;

            if (ProcessUtil.AccessUpdateFiles)
            {
                string firmwareVersionFilePath = Path.Combine(ProcessUtil.ExecutableDirectory,
                                                               cFirmwareMetadataBridgeBaseName,
                                                               cFirmwareMetadataBridgeVersionFileName);

                try
                {
                    using (
                        StreamReader reader = new StreamReader(firmwareVersionFilePath))
                    {
                        reader.ReadLine();
                        string versionString = reader.ReadLine();
                        if (versionString != null)
                        {
                            result = uint.Parse(versionString);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'",
                                    firmwareVersionFilePath, ex.Message);
                    result = 0;
                }
            }
            return result;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Clears the row of every port.
        /// </summary>
        internal void UpdateBitmap()
        {
            foreach (TextFileSerializer externalCard in _ExternalCards)
            {
                externalCard.ShowTreeNode();
            }
        }

        #endregion
    }
    #endregion
}
