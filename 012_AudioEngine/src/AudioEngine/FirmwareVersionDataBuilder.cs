/*
 * Builds the status row for the firmware on one 023, 053 or 041 card. Each Get method names the
 * card and picks a versioned component and a numeric update target that matches
 * FirmwareUpdateTarget. When the installed version is 20000 or more, both switch to the lattice
 * variant. CheckComponent then asks the catalogue for the required version and turns the
 * comparison into status text and a flag that enables the update button.
 */
using System.Globalization;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;

namespace AudioEngine
{
    internal class FirmwareVersionDataBuilder : IBuildsFirmwareVersionData
    {
        /// <summary>
        /// Installed versions at or above this count as lattice firmware, so 20100 selects the
        /// lattice component and a target in the 256 range.
        /// </summary>
        private const ushort LatticeFirmwareVersion = 20000;
        private readonly RequiredVersionsCatalogue catalogue;

        public FirmwareVersionDataBuilder(RequiredVersionsCatalogue requiredVersionsCatalogue)
        {
            catalogue = requiredVersionsCatalogue;
        }

        private RequiredVersionsCatalogue RequiredVersionsCatalogue => catalogue;

        public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
        {
            string name = info.DeviceName + " 023 Card ";

            VersionedComponent component = VersionedComponent.Card023External;
            int currentVersion = info.CurrentVersion;

            // 1 is FirmwareUpdateTarget.Card023First. External cards add cardNum, so cardNum 1
            // gives 2, which is Card023Second.
            int updateTarget = 1;
            int connector = info.Connector;
            if (info.IsLocal)
            {
                component = VersionedComponent.Card023Local;
                name += connector.ToString();
                // Local cards are named by connector and report the connector shifted by 31, so
                // connector 2 becomes 33. Their update target stays 1.
                connector += 31;
            }
            else
            {
                name += (cardNum + 1).ToString();
                updateTarget += cardNum;
            }

            if (currentVersion >= LatticeFirmwareVersion)
            {
                component = VersionedComponent.Card023Lattice;
                // Lattice targets are the plain ones plus 256. Local cards always take 257, and an
                // external card with cardNum 1 takes 258.
                updateTarget = 257 + (info.IsLocal ? 0 : cardNum);
            }

            return CheckComponent(name, component, info.CurrentVersion, info.IsLocal, connector, info.DaisyChainIndex, updateTarget);

        }

        public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
        {
            string name = info.DeviceName + " 053 Card " + (cardNum + 1).ToString();
            VersionedComponent component = VersionedComponent.Card053;
            int currentVersion = info.CurrentVersion;

            // 3 is Card053First, so cardNum 0 gives 3 and cardNum 1 gives 4. The lattice branch
            // uses 259 plus cardNum instead.
            int updateTarget = 3 + cardNum;
            if (currentVersion >= LatticeFirmwareVersion)
            {
                component = VersionedComponent.Card053Lattice;
                updateTarget = 259 + cardNum;
            }

            return CheckComponent(name, component, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, updateTarget);

        }

        // 041 card isn't numbered
        public VersionData Get041VersionData(VersionedComponentInfo info)
        {
            string name = info.DeviceName + " 041 Card";
            VersionedComponent component = VersionedComponent.Card041;
            int currentVersion = info.CurrentVersion;

            FirmwareUpdateTarget updateTarget = FirmwareUpdateTarget.Card041;
            if (currentVersion >= LatticeFirmwareVersion)
            {
                component = VersionedComponent.Card041Lattice;
                updateTarget = FirmwareUpdateTarget.Card041Lattice;
            }

            return CheckComponent(name, component, currentVersion, false, info.Connector, info.DaisyChainIndex, (int)updateTarget);
        }

        /// <summary>
        /// The checks run in order, so a missing required version is reported before a missing
        /// installed one. Any mismatch, higher or lower, enables the update.
        /// </summary>
        private VersionData CheckComponent(string name, VersionedComponent component, int currentVersion, bool isLocal, int connector, int daisyChainIndex, int updateTarget)
        {
            string installedVersion = string.Empty;
            string updateVersion = string.Empty;

            // Throws ArgumentOutOfRangeException when the catalogue has no entry for the
            // component, which is true of every component outside the live family.
            var requiredVersion = RequiredVersionsCatalogue.GetRequiredVersion(component);
            if (requiredVersion == RequiredVersionsCatalogue.UnknownVersion)
                return new VersionData(name, installedVersion, updateVersion, "Error: Missing update file", false, "Update", connector, daisyChainIndex, updateTarget, null);
                    
            updateVersion = requiredVersion.ToString(CultureInfo.InvariantCulture);

            // Zero also means unknown for the installed version. The required version is still
            // shown while the installed column stays empty.
            if (currentVersion == RequiredVersionsCatalogue.UnknownVersion)
                return new VersionData(name, installedVersion, updateVersion, "Error: No current version", false, "Update", connector, daisyChainIndex, updateTarget, null);

            installedVersion = currentVersion.ToString(CultureInfo.InvariantCulture);

            if (currentVersion == requiredVersion)
                return new VersionData(name, installedVersion, updateVersion, "Up to date", false, "Update", connector, daisyChainIndex, updateTarget, null);
            
            return new VersionData(name, installedVersion, updateVersion, "Press and hold button to start update (refer to install notes)", true, "Update", connector, daisyChainIndex, updateTarget, null);
        }
    }
}
