/*
 * Builds the firmware version rows for 023, 053 and 041 cards. Each Get method composes a display
 * name, a connector and a component index for its card type. BuildVersionData then compares the
 * card's current version with the required version from the catalogue, which sets the status text
 * and whether the Update action is enabled.
 */
using System.Globalization;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;

namespace AudioEngine
{
    internal class SymbolOptions : IBuildsFirmwareVersionData
    {
        private const VersionedComponent Card023Local = (VersionedComponent)0;

        private const VersionedComponent Card023External = (VersionedComponent)1;

        private readonly RequiredVersionsCatalogue requiredVersions;

        public SymbolOptions(RequiredVersionsCatalogue requiredVersions)
        {
            this.requiredVersions = requiredVersions;
        }

        private RequiredVersionsCatalogue RequiredVersionsCatalogue => requiredVersions;

        /// <summary>
        /// Local and external 023 cards are numbered differently. Local with connector 2: the name
        /// ends "023 Card 2", the connector becomes 33, and the index stays 1. External with
        /// cardNum 0: the name ends "Card 1", the index is 1, and the connector is unchanged.
        /// </summary>
        public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
        {
            string name = info.DeviceName + " 023 Card ";
            int componentIndex = 1;
            int connector = info.Connector;
            if (info.IsLocal)
            {
                name += connector;
                connector += 31;
            }
            else
            {
                name += (cardNum + 1);
                componentIndex += cardNum;
            }
            return BuildVersionData(name, info.IsLocal ? Card023Local : Card023External, info.CurrentVersion, info.IsLocal, connector, info.DaisyChainIndex, componentIndex);
        }

        /// <summary>
        /// cardNum 0 gives component index 3 and name "Card 1"; cardNum 1 gives index 4. These rows
        /// are never marked local.
        /// </summary>
        public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
        {
            string name = info.DeviceName + " 053 Card " + (cardNum + 1);
            int componentIndex = 3 + cardNum;
            return BuildVersionData(name, VersionedComponent.Card053, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, componentIndex);
        }

        /// <summary>
        /// The 041 card always uses component index 0 and takes no card number.
        /// </summary>
        public VersionData Get041VersionData(VersionedComponentInfo info)
        {
            string name = info.DeviceName + " 041 Card";
            return BuildVersionData(name, VersionedComponent.Card041, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, 0);
        }

        /// <summary>
        /// Checks run in order: a required version of 0 means the update file is missing, then a
        /// current version of 0 means it is unknown, then equality means up to date. Strings not
        /// yet filled stay empty. Only the last case enables the action, for any mismatch, even a
        /// current version above the required one. Example: required 5, current 4 gives "4", "5",
        /// enabled.
        /// </summary>
        private VersionData BuildVersionData(string name, VersionedComponent component, int currentVersion, bool isLocal, int connector, int daisyChainIndex, int componentIndex)
        {
            string current = string.Empty;
            string required = string.Empty;
            int requiredVersion = RequiredVersionsCatalogue.GetRequiredVersion(component);
            if (requiredVersion == 0)
            {
                return new VersionData(name, current, required, "Error: Missing update file", false, "Update", connector, daisyChainIndex, componentIndex);
            }
            required = requiredVersion.ToString(CultureInfo.InvariantCulture);
            if (currentVersion == 0)
            {
                return new VersionData(name, current, required, "Error: No current version", false, "Update", connector, daisyChainIndex, componentIndex);
            }
            current = currentVersion.ToString(CultureInfo.InvariantCulture);
            if (currentVersion == requiredVersion)
            {
                return new VersionData(name, current, required, "Up to date", false, "Update", connector, daisyChainIndex, componentIndex);
            }
            return new VersionData(name, current, required, "Press and hold button to start update (refer to install notes)", true, "Update", connector, daisyChainIndex, componentIndex);
        }
    }
}
