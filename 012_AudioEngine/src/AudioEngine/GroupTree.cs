/*
 * Tracks the firmware state of one card position in a blacklight port and drives its version
 * readout. The constructor builds the update button and the version area from this object, then
 * shows the default display. SplitStore receives each status change, picks the firmware file and
 * required version for the device type, and passes the card's reported version to QuoteOptions,
 * which chooses the status text. FullFilePath, CurrentVersion and RequiredVersion are what the
 * update button's Input passes on when it is pressed.
 */
using System.Diagnostics;
using System.IO;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

/*
    External 051 card firmware update: card context
 */

namespace AudioEngine
{
    /// <summary>
    /// Card update parent access class: one card position (lower or upper) in a blacklight port.
    /// </summary>
    internal class GroupTree
    {
        public GroupTree(int blacklightPortIndex, ServerStream.ReferenceHelper cardIndex)
        {
            // Both properties must be set before the two objects below are built, because their
            // base constructor calls read owner.BlacklightPortIndex and owner.CardIndex.
            BlacklightPortIndex = blacklightPortIndex;
            CardIndex = cardIndex;

            new BookmarkInvoker(this);
            _versionData = new ConditionStream(this);
            NavigateSolution();
        }

        private readonly ConditionStream _versionData;

        public string FullFilePath { get; private set; }
        public uint CurrentVersion { get; private set; }
        public uint RequiredVersion { get; private set; }
        public int BlacklightPortIndex { get; private set; }
        public ServerStream.ReferenceHelper CardIndex { get; private set; }

        #region Initialisation

        private static readonly SeverityTraceSource CardTrace =
            new SeverityTraceSource("External051Card", true);

        /// <summary>
        /// requiredVersion is tested first, so current 0 with required 0 shows the missing-file
        /// error rather than Up to date. With current 5 and required 7 the button is enabled. A
        /// current version of 0 makes ConditionStream send an empty list. RequiredVersion is not
        /// set here; SplitStore sets it before calling.
        /// </summary>
        public void QuoteOptions(string name, uint currentVersion, uint requiredVersion)
        {
            CurrentVersion = currentVersion;
            if (requiredVersion == 0)
            {   // No firmware available for update - rev 0 usually means we cannot read the version file
                _versionData.FreeConfigAndTestStream(name, CurrentVersion, requiredVersion, "Error: Missing update file", false);
            }
            else if (CurrentVersion == requiredVersion)
            {   // Version already up-to-date
                _versionData.FreeConfigAndTestStream(name, CurrentVersion, requiredVersion, "Up to date", false);
            }
            else
            {
                _versionData.FreeConfigAndTestStream(name, CurrentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
            }

        }

        internal void NavigateSolution()
        {
            _versionData.ExtractPluginAndTestStream();
        }

        public void SplitStore(BlacklightStatusEventArgs status)
        {
            // Device types with no case here leave the display and the properties as they were.
            switch (status.DeviceType)
            {
                case BlacklightDeviceType.Empty:
                    NavigateSolution();
                    break;

                case BlacklightDeviceType.Single:
                    FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, Page.urlList, Page.userDataID);
                    RequiredVersion = Page.RequiredVersion051;
                    // CardIndex urlList takes LowerVersion. cancelInitialized is the upper
                    // position, which a Single device cannot have, so it is traced and reset;
                    // FullFilePath and RequiredVersion are still assigned first.
                    switch (CardIndex)
                    {
                        case ServerStream.ReferenceHelper.urlList:
                            QuoteOptions("BLII/MADI Concentrator 051 Card " + BlacklightPortIndex, status.LowerVersion, RequiredVersion);
                            break;

                        case ServerStream.ReferenceHelper.cancelInitialized:
                            CardTrace.TraceEvent(TraceEventType.Error, 0, "SetDeviceType - a BlacklightDeviceType.Single cannot have an upper card index");
                            NavigateSolution();
                            break;
                    }
                    break;

                case BlacklightDeviceType.Twin:
                    FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, Page.parentVersion, Page.categoryID);
                    RequiredVersion = Page.RequiredVersion051Twin;
                    switch (CardIndex)
                    {
                        case ServerStream.ReferenceHelper.urlList:
                            QuoteOptions("BLII/MADI Concentrator 051 Card " + BlacklightPortIndex + "a", status.LowerVersion, RequiredVersion);
                            break;

                        case ServerStream.ReferenceHelper.cancelInitialized:
                            QuoteOptions("BLII/MADI Concentrator 051 Card " + BlacklightPortIndex + "b", status.UpperVersion, RequiredVersion);
                            break;
                    }
                    break;

                case BlacklightDeviceType.HCExternal:
                    CardTrace.TraceEvent(TraceEventType.Error, 0, "SetDeviceType - we must not be set to BlacklightDeviceType.HCExternal");
                    NavigateSolution();
                    break;
            }
        }
        #endregion
    }
}
