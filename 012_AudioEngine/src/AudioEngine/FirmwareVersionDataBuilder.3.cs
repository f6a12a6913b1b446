/*
 * Builds one VersionData row for each 023, 053 or 041 firmware card. Each public method works out
 * a display name, connector and sort order. CreateVersionData then compares the card's current
 * version with the catalogue's required version to pick the status text and to decide whether an
 * update is offered. Sort order puts the 041 at 0, 023 cards from 1 and 053 cards from 3.
 */
using System;
using System.Globalization;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;

namespace AudioEngine
{
    class FirmwareVersionDataBuilder : IBuildsFirmwareVersionData
    {
        public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
        {
            string name = info.DeviceName + " 023 Card ";
            int order = 1;
            int connector = info.Connector;

            if (info.IsLocal)
            {
                // The name uses the raw connector before it is offset, so local connector 1 gives
                // "... 023 Card 1" and connector 32.
                name += connector;
                connector += 31; // Local sonnet cards start their connector numbers at 32.
            }
            else
            {
                // Remote cards are named and ordered by a zero-based cardNum, so cardNum 1 gives
                // "Card 2" with order 2.
                name += cardNum + 1;
                order += cardNum;
            }
            return CreateVersionData(name, VersionedComponent.Card023, info.CurrentVersion, info.IsLocal, connector, info.DaisyChainIndex, order);
        }

        public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
        {
            string name = info.DeviceName + " 053 Card " + (cardNum + 1);
            int order = 3 + cardNum;
            // 053 cards are never treated as local and keep their raw connector.
            return CreateVersionData(name, VersionedComponent.Card053, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, order);
        }

        public VersionData Get041VersionData(VersionedComponentInfo info)
        {
            string name = info.DeviceName + " 041 Card";
            return CreateVersionData(name, VersionedComponent.Card041, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, 0);
        }

        /// <summary>
        /// The checks run in a fixed order, and only a known current version that differs from the
        /// required one sets the update flag to true.
        /// </summary>
        private VersionData CreateVersionData(String name, VersionedComponent componentVersion, Int32 currentVersion, Boolean isLocal, Int32 connectorIndex, Int32 daisyIndex, Int32 order)
        {
            var current = String.Empty;
            String requiredVersionBuild = String.Empty;

            // Get the required version
            Int32 requiredVersion = RequiredVersionsCatalogue.GetRequiredVersion(componentVersion);

            // A required version of 0 returns at once with both version strings empty.
            if (requiredVersion == 0)
            {
                return new VersionData(name, current, requiredVersionBuild, "Error: Missing update file", false, connectorIndex, daisyIndex, order);
            }
            requiredVersionBuild = requiredVersion.ToString(CultureInfo.InvariantCulture);

            // Get the current version
            if (currentVersion == 0)
            {
                // Here the required version is already filled in and the current version stays
                // empty.
                return new VersionData(name, current, requiredVersionBuild, "Error: No current version", false, connectorIndex, daisyIndex, order);
            }
            current = currentVersion.ToString(CultureInfo.InvariantCulture);

            // If the current version is the same as the required version
            if (currentVersion == requiredVersion)
            {
                return new VersionData(name, current, requiredVersionBuild, "Up to date", false, connectorIndex, daisyIndex, order);
            }

            return new VersionData(name, current, requiredVersionBuild, "Press and hold button to start update (refer to install notes)", true, connectorIndex, daisyIndex, order);
        }
    }
}
