/*
 * Builds VersionData rows for 023, 053 and 041 cards through IBuildsFirmwareVersionData. Each
 * public method composes the card label, connector and metaData, then calls BuildVersionData.
 * BuildVersionData gets the latest version for the card's IconTree entry from the shared
 * TemplateStream and compares it with the card's current version to choose a status text and
 * whether an update may start.
 */
using System.Globalization;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;

namespace AudioEngine
{
    class PaneInfo : IBuildsFirmwareVersionData
    {

        private readonly TemplateStream firmwareFiles;

        public PaneInfo(TemplateStream firmwareFiles)
        {
            this.firmwareFiles = firmwareFiles;
        }

        #region IBuildsFirmwareVersionData

        /// <summary>
        /// Returns 023 version data.
        /// </summary>
        public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
        {
            // Firmware Update
            string cardText = info.DeviceName + " 023 Card ";
            int metaData = 1;
            int connector = info.Connector;

            // A local card is labelled by its connector and keeps metaData 1, and its connector is
            // offset by 11. A remote card is labelled by position instead: cardNum 2 gives "Card
            // 3" and metaData 3.
            if (info.IsLocal)
            {
                cardText += connector;
                connector += 11;
            }
            else
            {
                cardText += (cardNum + 1);
                metaData += cardNum;
            }
            
            return BuildVersionData(cardText, IconTree.queryID, info.CurrentVersion, info.IsLocal, connector, info.DaisyChainIndex, metaData);
        }

        /// <summary>
        /// Returns 053 version data.
        /// </summary>
        public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
        {
            // Firmware Update
            string cardText = info.DeviceName + " 053 Card " + (cardNum + 1);
            // Here cardNum 0 gives metaData 3 and label "Card 1". Every 053 card is treated as
            // non-local, so it always gets the device power-cycle message.
            int metaData = 3 + cardNum;

            return BuildVersionData(cardText, IconTree.sessionCache, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, metaData);
        }

        /// <summary>
        /// Returns 041 version data.
        /// </summary>
        public VersionData Get041VersionData(VersionedComponentInfo info)
        {
            string cardText = info.DeviceName + " 041 Card";
            return BuildVersionData(cardText, IconTree.activeFont, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, 0);
        }

        #endregion

        /// <summary>
        /// Helper common to 023, 041 and 053.
        /// </summary>
        private VersionData BuildVersionData(string cardText, IconTree firmware, int currentVersion, bool isLocal, int connector, int daisyChainIndex, int metaData)
        {
            string currentVersionText = string.Empty;
            string requiredVersionText = string.Empty;

            // A result of 0 counts as a missing update file. That check comes first, so a card
            // that does report a version still gets this error row with empty version texts.
            int latestVersion = this.firmwareFiles.UncheckAction(firmware);
            if (latestVersion == 0)
            {
                return new VersionData(cardText, currentVersionText, requiredVersionText, "Error: Missing update file", false, connector, daisyChainIndex, metaData);
            }
            // The required text is set before the current-version check, so a "No current version"
            // row still shows the required version.
            requiredVersionText = latestVersion.ToString(CultureInfo.InvariantCulture);

            if (currentVersion == 0)
            {
                return new VersionData(cardText, currentVersionText, requiredVersionText, "Error: No current version", false, connector, daisyChainIndex, metaData);
            }
            
            currentVersionText = currentVersion.ToString(CultureInfo.InvariantCulture);

            if (currentVersion == latestVersion)
            {
                return new VersionData(cardText, currentVersionText, requiredVersionText, "Up to date", false, connector, daisyChainIndex, metaData);
            }

            // Only the power-cycle wording differs between the local and remote cases. Both are
            // returned only when both versions are non-zero and unequal, and both set the update
            // flag to true.
            if (isLocal)
            {
                return new VersionData(cardText, currentVersionText, requiredVersionText, "Press and hold button to start update (console power cycle required)", true, connector, daisyChainIndex, metaData);
            }

            return new VersionData(cardText, currentVersionText, requiredVersionText, "Press and hold button to start update (device power cycle required)", true, connector, daisyChainIndex, metaData);
        }
    }
}
