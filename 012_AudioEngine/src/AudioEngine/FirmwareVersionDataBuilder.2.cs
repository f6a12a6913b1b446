using System.Globalization;

using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;

namespace AudioEngine
{
    /// <summary>
    /// Builds <see cref="VersionData"/> originating from a <see cref="VersionedComponentInfo"/>.
    /// </summary>
    internal class FirmwareVersionDataBuilder : IBuildsFirmwareVersionData
    {
        /// <summary>
        /// Installed versions at or above this mark the card as running Lattice firmware, which
        /// selects the Lattice catalogue entry and card number.
        /// </summary>
        const ushort LatticeVersionThreshold = 20000;

        private readonly RequiredVersionsCatalogue requiredVersions;

        public FirmwareVersionDataBuilder(RequiredVersionsCatalogue requiredVersions)
        {
            this.requiredVersions = requiredVersions;
        }

        private RequiredVersionsCatalogue RequiredVersionsCatalogue => requiredVersions;

        /// <summary>
        /// Returns <see cref="VersionData"/> for specified
        /// 023 card. 
        /// </summary>
        /// <param name="info">Populated by the firmware update callback.</param>
        /// <param name="cardNum">Zero-based.</param>
        /// <returns>A <see cref="VersionData"/> instance.</returns>
        public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
        {
            // Is it a local or external connection?
            string nodeType = info.DeviceName + " 023 Card ";

            VersionedComponent component =
                VersionedComponent.Card023External;
            int currentVersion = info.CurrentVersion;
            // 1 equals FirmwareCard.Card023A, so the external card number becomes Card023A plus
            // cardNum: 1 for the first card, 2 for the second.
            int card = 1;
            int connector = info.Connector;

            if (info.IsLocal)
            {
                component = VersionedComponent.Card023Local;
                // Local cards are named by connector, external cards by their 1-based position.
                nodeType += connector;
                // Shifts local connectors up by 31 for the reported value, so connector 1 is
                // reported as 32.
                connector += 31;
            }
            else
            {
                nodeType += (cardNum + 1);
                card += cardNum;
            }

            if (currentVersion >= LatticeVersionThreshold)
            {
                // 023 lattice firmware versions should be >= 20000
                component = VersionedComponent.Card023Lattice;
                // Local Lattice cards always map to Card023ALattice (257); external card 1 maps to
                // 258.
                card = (int)FirmwareCard.Card023ALattice + (info.IsLocal ? 0 : cardNum);
            }

            return BuildVersionData(nodeType, component, info.CurrentVersion, info.IsLocal,
                connector, info.DaisyChainIndex, card);
        }

        /// <summary>
        /// Returns <see cref="VersionData"/> for specified 
        /// 053 card.
        /// </summary>
        /// <param name="info">Populated by the firmware update callback.</param>
        /// <param name="cardNum">Zero-based.</param>
        /// <returns>A <see cref="VersionData"/> instance.</returns>
        public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
        {
            string nodeType = info.DeviceName + " 053 Card " + (cardNum + 1);

            VersionedComponent component = VersionedComponent.Card053;
            int currentVersion = info.CurrentVersion;
            // Assumes cardNum is 0 or 1, giving Card053A (3) or Card053B (4).
            int card = (int)FirmwareCard.Card053A + cardNum;

            // Check if it is a lattice firmware.
            if (currentVersion >= LatticeVersionThreshold)
            {
                component = VersionedComponent.Card053Lattice;
                card = (int)FirmwareCard.Card053ALattice + cardNum;
            }

            // Passes local as false; only 023 cards carry the local flag.
            return BuildVersionData(nodeType, component, info.CurrentVersion, false,
                info.Connector, info.DaisyChainIndex, card);
        }

        /// <summary>
        /// Returns <see cref="VersionData"/> for specified
        /// 041 card.
        /// </summary>
        /// <param name="info">Populated by the firmware update callback.</param>
        /// <returns>A <see cref="VersionData"/> instance.</returns>
        public VersionData Get041VersionData(VersionedComponentInfo info)
        {
            string nodeType = info.DeviceName + " 041 Card";

            VersionedComponent component = VersionedComponent.Card041;
            int currentVersion = info.CurrentVersion;
            FirmwareCard card = FirmwareCard.Card041;

            // Check if it is a lattice firmware.
            if (currentVersion >= LatticeVersionThreshold)
            {
                component = VersionedComponent.Card041Lattice;
                card = FirmwareCard.Card041Lattice;
            }

            return BuildVersionData(nodeType, component, info.CurrentVersion, false,
                info.Connector, info.DaisyChainIndex, (int)card);
        }

        /// <summary>
        /// Central workhorse method which takes info provided and produces
        /// <see cref="VersionData"/> by querying the installation.
        /// </summary>
        /// <param name="nodeType">Friendly node name for UI purposes.</param>
        /// <param name="component"><see cref="VersionedComponent"/></param>
        /// <param name="version">Current firmware version</param>
        /// <param name="local"><see langword="true"/> if local component (023 cards only).</param>
        /// <param name="connector">Active connector.</param>
        /// <param name="daisyChainIndex">Active daisy chain index.</param>
        /// <param name="card">The card to update.</param>
        /// <returns>A <see cref="VersionData"/> instance.</returns>
        VersionData BuildVersionData(string nodeType, VersionedComponent component,
            int version, bool local, int connector, int daisyChainIndex, int card)
        {
            string currentVersion = string.Empty;
            string activeVersion = string.Empty;

            int requiredVersion = RequiredVersionsCatalogue.GetRequiredVersion(component);
            // A required version of zero is taken to mean no update file is installed, so updating
            // is offered as disabled.
            if (requiredVersion == 0)
            {
                return new VersionData(nodeType, currentVersion, activeVersion, "Error: Missing update file",
                    false, "Update", connector, daisyChainIndex, card, null);
            }

            activeVersion = requiredVersion.ToString(CultureInfo.InvariantCulture);

            // Zero means the card reported no version; updating stays disabled rather than
            // comparing against the requirement.
            if (version == 0)
            {
                return new VersionData(nodeType, currentVersion, activeVersion, "Error: No current version",
                    false, "Update", connector, daisyChainIndex, card, null);
            }

            currentVersion = version.ToString(CultureInfo.InvariantCulture);

            // Only an exact match counts as current. A newer installed version still enables the
            // update button.
            if (version == requiredVersion)
            {
                return new VersionData(nodeType, currentVersion, activeVersion, "Up to date",
                    false, "Update", connector, daisyChainIndex, card, null);
            }

            return new VersionData(nodeType, currentVersion, activeVersion,
                "Press and hold button to start update (refer to install notes)", true,
                "Update", connector, daisyChainIndex, card, null);
        }
    }
}
