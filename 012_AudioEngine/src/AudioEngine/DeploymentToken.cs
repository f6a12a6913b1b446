/*
 * Builds the VersionData records that show, for each 023, 053 and 041 card, a display name, the
 * loaded and required firmware versions, a status message and whether an update can be offered.
 * Each public getter works out a name and numbering from the component info and a card index, then
 * hands off to BuildVersionData. BuildVersionData compares the loaded version with the catalogue's
 * required version. No state is kept between calls.
 */
using System.Globalization;

using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.TalbeVik.IO;

namespace AudioEngine
{
    /// <summary>
    /// Fetches version info from an asset catalogue and embeds it in a VersionData
    /// object that is packaged and sent to the network.
    /// </summary>
    internal class DeploymentToken : IBuildsFirmwareVersionData
    {
        public DeploymentToken()
        {
        }

        public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
        {
            // In both branches the name ends in a card number. Local cards use the connector;
            // daisy-chained cards use cardNum + 1.
            string name = info.DeviceName + " 023 Card ";
            var number = 1;
            var displayNumber = info.Connector;
            // Local example: Connector 1 gives name "... 023 Card 1", displayNumber 32 and number
            // 1. Daisy-chain example: cardNum 1 gives name "... 023 Card 2", number 2, and
            // displayNumber stays the connector.
            if (info.IsLocal)
            {
                // Main chassis is always 31 19 A and 32 19 B.
                name += displayNumber;
                displayNumber += 31;
            }
            else
            {
                // Daisy chain is always 01 01 A and 02 01 B.
                name += (cardNum + 1);
                number += cardNum;
            }
            return this.BuildVersionData(name, VersionedComponent.Card023, info.CurrentVersion, info.IsLocal, displayNumber, info.DaisyChainIndex, number);
        }

        public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
        {
            string name = info.DeviceName + " 053 Card " + (cardNum + 1);
            // Hardware card index for 053 cards starts at 3, so cardNum 0 maps to 3 and cardNum 1
            // maps to 4.
            var number = 3 + cardNum;
            return this.BuildVersionData(name, VersionedComponent.Card053, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, number);
        }

        public VersionData Get041VersionData(VersionedComponentInfo info)
        {
            string name = info.DeviceName + " 041 Card";
            // The 041 card is always reported as non-local with hardware card index 0.
            return this.BuildVersionData(name, VersionedComponent.Card041, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, 0);
        }

        /// <summary>
        /// Checks run in a fixed order: missing update file, then missing current version, then
        /// equality. Only the final fall-through sets the update-available flag to true. Any
        /// mismatch offers an update, including a loaded version above the required one. Example:
        /// loaded 5 and required 7 give strings "5" and "7" and the update prompt. The `number`
        /// argument becomes the record's display number.
        /// </summary>
        private VersionData BuildVersionData(string name, VersionedComponent type, int loadedVersion, bool local, int number, int interfaceNumber, int hwCardIndex)
        {
            string currentVersion = string.Empty, requiredVersion = string.Empty;

            // Returns 0 if Update file missing.
            int required = RequiredVersionsCatalogue.GetRequiredVersion(type);
            if (required == 0)
            {
                return new VersionData(name, currentVersion, requiredVersion, "Error: Missing update file", false, number,
                    interfaceNumber, hwCardIndex);
            }

            // Invariant culture keeps the version string free of locale-specific digit grouping or
            // formatting.
            requiredVersion = required.ToString(CultureInfo.InvariantCulture);

            // Returns 0 if version query error.
            if (loadedVersion == 0)
            {
                return new VersionData(name, currentVersion, requiredVersion, "Error: No current version", false, number,
                    interfaceNumber, hwCardIndex);
            }
            currentVersion = loadedVersion.ToString(CultureInfo.InvariantCulture);

            if (loadedVersion == required)
            {
                return new VersionData(name, currentVersion, requiredVersion, "Up to date", false, number,
                    interfaceNumber, hwCardIndex);
            }

            return new VersionData(name, currentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true, number, interfaceNumber, hwCardIndex);
        }
    }
}
