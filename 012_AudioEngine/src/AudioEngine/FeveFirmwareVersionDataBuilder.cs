using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;
using System.Globalization;

namespace AudioEngine
{
    /// <summary>
    ///     Builds the firmware version data for the Tempest feve cards.
    /// </summary>
    internal class FeveFirmwareVersionDataBuilder : IBuildsFirmwareVersionData
    {
        private readonly RequiredVersionsCatalogue requiredVersionsCatalogue;

        private RequiredVersionsCatalogue RequiredVersionsCatalogue => requiredVersionsCatalogue;

        public FeveFirmwareVersionDataBuilder(RequiredVersionsCatalogue requiredVersionsCatalogue)
        {
            this.requiredVersionsCatalogue = requiredVersionsCatalogue;
        }

        /// <summary>
        ///     Creates an instance of VersionData that represents a 023 card by using the values in the given
        ///     VersionedComponentInfo object.
        /// </summary>
        public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
        {
            // Local cards are labelled by connector. External cards are labelled by 1-based card
            // number.
            string text = info.DeviceName + " 023 Card ";
            int portStatusIndex = 1;
            int connector = info.Connector;
            if (info.IsLocal)
            {
                text += connector.ToString();
                // Local 023 cards report connector + 31. For example, connector 2 becomes 33.
                connector += 31;
            }
            else
            {
                text += (cardNum + 1).ToString();
                // External cards use port status index 1 + cardNum, so card 0 gets 1 and card 1
                // gets 2. Local cards stay at 1.
                portStatusIndex += cardNum;
            }
            return CreateVersionData(text, (!info.IsLocal) ? VersionedComponent.Card023External : VersionedComponent.Card023Local, info.CurrentVersion, info.IsLocal, connector, info.DaisyChainIndex, portStatusIndex);
        }

        /// <summary>
        ///     Creates an instance of VersionData that represents a 053 card by using the values in the given
        ///     VersionedComponentInfo object.
        /// </summary>
        public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
        {
            // 053 cards use port status index 3 + cardNum, which gives 3 and 4. They are never
            // marked active.
            return CreateVersionData(info.DeviceName + " 053 Card " + (cardNum + 1).ToString(), VersionedComponent.Card053, info.CurrentVersion, activeConnection: false, info.Connector, info.DaisyChainIndex, 3 + cardNum);
        }

        /// <summary>
        ///     Creates an instance of VersionData that represents a 041 card by using the values in the given
        ///     VersionedComponentInfo object.
        /// </summary>
        public VersionData Get041VersionData(VersionedComponentInfo info)
        {
            string text = info.DeviceName + " 041 Card";
            // The 041 card always uses port status index 0.
            return CreateVersionData(text, VersionedComponent.Card041, info.CurrentVersion, activeConnection: false, info.Connector, info.DaisyChainIndex, 0);
        }

        /// <summary>
        ///     Creates an instance of VersionData that represents a Tempest device using the given information.
        /// </summary>
        /// <param name="displayName">Name to use for firmware device display.</param>
        /// <param name="component">The component to make data for.</param>
        /// <param name="version">The current version.</param>
        /// <param name="activeConnection">Is this the primary device and active for control and monitoring.</param>
        /// <param name="connector">The connector / physical port number.</param>
        /// <param name="location">
        ///     The daisy chain location starting at zero for the first (master) device and increments for each
        ///     daisy chained device
        /// </param>
        /// <param name="fcPortStatusRfIndex">
        ///     The port status index stored in the version data.
        /// </param>
        /// <returns>The filled-in device block.</returns>
        private VersionData CreateVersionData(string displayName, VersionedComponent component, int version, bool activeConnection, int connector, int location, int fcPortStatusRfIndex)
        {
            string hardwareVersion = string.Empty;
            string availableVersion = string.Empty;
            int requiredVersion = RequiredVersionsCatalogue.GetRequiredVersion(component);
            // A required version of 0 is treated as having no update file. The available version
            // stays empty.
            if (requiredVersion == 0)
            {
                return new VersionData(displayName, hardwareVersion, availableVersion, "Error: Missing update file", false, "Update", connector, location, fcPortStatusRfIndex, null);
            }
            availableVersion = requiredVersion.ToString(CultureInfo.InvariantCulture);
            // A current version of 0 means the card did not report one.
            if (version == 0)
            {
                return new VersionData(displayName, hardwareVersion, availableVersion, "Error: No current version", false, "Update", connector, location, fcPortStatusRfIndex, null);
            }
            hardwareVersion = version.ToString(CultureInfo.InvariantCulture);
            // Any difference, older or newer, offers an update.
            if (version == requiredVersion)
            {
                return new VersionData(displayName, hardwareVersion, availableVersion, "Up to date", false, "Update", connector, location, fcPortStatusRfIndex, null);
            }
            return new VersionData(displayName, hardwareVersion, availableVersion, "Press and hold button to start update (refer to install notes)", true, "Update", connector, location, fcPortStatusRfIndex, null);
        }
    }
}
