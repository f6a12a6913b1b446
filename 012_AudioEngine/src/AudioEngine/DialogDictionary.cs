/*
 * Keeps the firmware status display for the 151 card on one Blacklight port up to date. SortStream
 * receives a device status and, for supported device types, builds a display name and derives a
 * current version. BatchBuildMemory then compares that version with the required version and sends
 * a status text to the PartitionLayout display. Absent or unsupported devices reset the display
 * through JoinCondition, which also runs at construction so the display starts in its reset state.
 */
using System.Diagnostics;
using System.Text;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace AudioEngine
{
    /// <summary>
    /// For the 151 cards: displays the firmware version information of the card on a Blacklight port.
    /// </summary>
    internal class DialogDictionary
    {
        private static readonly SeverityTraceSource dspTrace = new SeverityTraceSource("External151Card");

        private readonly PartitionLayout updateVersionString;
        private uint currentVersion;
        private readonly int blacklightPortIndex;

        public DialogDictionary(int blacklightPortIndex)
        {
            this.blacklightPortIndex = blacklightPortIndex;
            // Must be assigned before JoinCondition below, because JoinCondition calls
            // ToggleWindow on it.
            updateVersionString = new PartitionLayout(this);
            new ViewLoader(this);
            JoinCondition();
        }

        public uint CurrentVersion
        {
            get
            {
                return currentVersion;
            }
            private set
            {
                currentVersion = value;
            }
        }

        public int BlacklightPortIndex
        {
            get
            {
                return blacklightPortIndex;
            }
        }

        /// <summary>
        /// Records the version, then picks the status. A required version of 0 gives the
        /// missing-file error, a match gives up to date, and any other value gives the
        /// update-required text; for example, required 7 with current 6 shows update required.
        /// </summary>
        public void BatchBuildMemory(string displayName, uint newCurrentVersion, uint requiredVersion)
        {
            CurrentVersion = newCurrentVersion;
            if (requiredVersion == 0)
            {
                updateVersionString.RemoveStub(displayName, CurrentVersion, requiredVersion, "Error: Missing update file", false);
            }
            else
            {
                if (CurrentVersion == requiredVersion)
                {
                    updateVersionString.RemoveStub(displayName, CurrentVersion, requiredVersion, "Up to date", true);
                }
                else
                {
                    updateVersionString.RemoveStub(displayName, CurrentVersion, requiredVersion, "Update required (refer to install notes)", true);
                }
            }
        }

        internal void JoinCondition()
        {
            // Only the display is reset; CurrentVersion keeps its last value.
            updateVersionString.ToggleWindow();
        }

        /// <summary>
        /// Device types not listed fall to the default case and leave both the stored version and
        /// the display unchanged.
        /// </summary>
        public void SortStream(BlacklightDeviceStatus statusIn)
        {
            switch (statusIn.DeviceType)
            {
                case BlacklightDeviceType.Primary:
                case BlacklightDeviceType.PocketPro:
                case BlacklightDeviceType.BridgeDantePrimarySecondary:
                case BlacklightDeviceType.BridgeDanteSecondaryPrimary:
                case BlacklightDeviceType.Bridge:
                case BlacklightDeviceType.XLightBridge:
                    // The version shown is the lower version less 32768; for example, 32773 gives
                    // 5.
                    uint newBlacklightVersion = statusIn.LowerVer - 32768;
                    StringBuilder newDisplayText = new StringBuilder();
                    AppendDeviceName(statusIn.DeviceType, newDisplayText);
                    // Appends the port index converted by AssignerRegularityHelper, so a Bridge
                    // gives "BLII Bridge 151 Card " followed by that value.
                    newDisplayText.Append(AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPortIndex, BlacklightPortIndex));
                    BatchBuildMemory(newDisplayText.ToString(), newBlacklightVersion, AssistantHelper.RequiredVersion);
                    break;

                case BlacklightDeviceType.None:
                    JoinCondition();
                    break;

                case BlacklightDeviceType.Single:
                    // Single and Twin are logged at information level and then reset in the same
                    // way as None.
                    dspTrace.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Single");
                    JoinCondition();
                    break;

                case BlacklightDeviceType.Twin:
                    dspTrace.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Twin");
                    JoinCondition();
                    break;

                default:
                    break;
            }
        }



        /// <summary>
        /// Helper function that appends the expected name for the device type.
        /// </summary>
        private static void AppendDeviceName(BlacklightDeviceType? deviceType, StringBuilder outputString)
        {
            PriroraAssert.Assert(deviceType.HasValue);
            // Primary, PocketPro and both Dante bridge types fall to the default name.
            switch (deviceType)
            {
                case BlacklightDeviceType.Bridge:
                    outputString.Append("BLII Bridge 151 Card ");
                    break;

                case BlacklightDeviceType.XLightBridge:
                    outputString.Append("X-Light Bridge 151 Card ");
                    break;

                default:
                    outputString.Append("ZenleLin 151 Card ");
                    break;
            }
        }



    }
}
