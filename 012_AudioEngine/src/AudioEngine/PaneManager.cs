/*
 * Builds one VersionData display row per card, giving its firmware status. Each public getter
 * works out the card's description, connector and display position, then hands them to
 * PublishLine. PublishLine compares the card's current version with the version the catalogue
 * requires for that component type and picks the status text. A zero from either source is treated
 * as missing.
 */
using System;
using System.Globalization;

using PRIRORA.AudioEngineLib.IO;

using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;

namespace AudioEngine
{
    internal class PaneManager : IBuildsFirmwareVersionData
    {
        private readonly RequiredVersionsCatalogue requiredVersionsCatalogue;

        public PaneManager(RequiredVersionsCatalogue requiredVersionsCatalogue)
        {
            this.requiredVersionsCatalogue = requiredVersionsCatalogue;
        }

        private RequiredVersionsCatalogue RequiredVersionsCatalogue
        {
            get
            {
                return requiredVersionsCatalogue;
            }
        }

        /// <summary>
        /// For a local card the label uses the connector, and the display position is always 1. For
        /// an external card the label uses cardNum + 1, and the position is 1 + cardNum.
        /// </summary>
        public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
        {
            string description = info.DeviceName + " 023 Card ";
            int displayPosition = 1;
            int connector = info.Connector;

            if (info.IsLocal)
            {
                description += connector;
                // Local connectors are shifted before publishing, so connector 2 shows as "Card 2"
                // but is stored as 33.
                connector += 31;
            }
            else
            {
                description += (cardNum + 1);
                // Example: cardNum 0 gives "Card 1" at position 1, and cardNum 1 gives "Card 2" at
                // position 2.
                displayPosition += cardNum;
            }

            return PublishLine(description, info.IsLocal ? VersionedComponent.Card023Local : VersionedComponent.Card023External, info.CurrentVersion, info.IsLocal, connector, info.DaisyChainIndex, displayPosition);
        }

        public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
        {
            string description = info.DeviceName + " 053 Card " + (cardNum + 1);
            // 053 cards start at position 3, so cardNum 0 is position 3 and cardNum 1 is position
            // 4.
            int displayPosition = 3 + cardNum;

            return PublishLine(description, VersionedComponent.Card053, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, displayPosition);
        }

        public VersionData Get041VersionData(VersionedComponentInfo info)
        {
            string description = info.DeviceName + " 041 Card";
            // The 041 card always takes display position 0.
            int displayPosition = 0;

            return PublishLine(description, VersionedComponent.Card041, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, displayPosition);
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins. A missing required version
        /// leaves both version strings empty. A missing current version leaves only the current
        /// string empty. Equal versions mean up to date.
        /// </summary>
        private VersionData PublishLine(String description,
                                       VersionedComponent cardType,
                                       int currentVersion,
                                       bool isLocal,
                                       int connector,
                                       int daisyChainIndex,
                                       int displayPosition)
        {
            #region Current Version

            String current = String.Empty;

            #endregion

            #region Update Version

            String update = String.Empty;

            bool updating = false;

            int latest = RequiredVersionsCatalogue.GetRequiredVersion(cardType);

            // A required version of 0 is read as meaning no update file is available.
            if (latest == 0)
            {
                return new VersionData(description, current, update, "Error: Missing update file", updating, connector, daisyChainIndex, displayPosition);
            }

            update = latest.ToString(CultureInfo.InvariantCulture);

            #endregion

            #region Errors

            if (currentVersion == 0)
            {
                return new VersionData(description, current, update, "Error: No current version", updating, connector, daisyChainIndex, displayPosition);
            }

            current = currentVersion.ToString(CultureInfo.InvariantCulture);

            // Only exact equality counts as up to date.
            if (currentVersion == latest)
            {
                return new VersionData(description, current, update, "Up to date", updating, connector, daisyChainIndex, displayPosition);
            }

            #endregion

            // Any other value, including a current version higher than the required one, marks the
            // row as updating.
            return new VersionData(description, current, update, "Press and hold button to start update (refer to install notes)", true, connector, daisyChainIndex, displayPosition);
        }
    }
}
