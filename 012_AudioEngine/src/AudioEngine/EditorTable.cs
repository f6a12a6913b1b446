using System.Globalization;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    ///     Builds firmware version data for display
    /// </summary>
    internal class EditorTable : IBuildsFirmwareVersionData
    {
        public EditorTable()
        {
        }

        #region IBuildsFirmwareVersionData Members

        /// <summary>
        ///     Build a VersionData object for the 023 card
        /// </summary>
        /// <param name="info">Version info</param>
        /// <returns>VersionData for the device</returns>
        public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
        {
            // Local 023 cards are named by connector and their connector is offset by 11; remote
            // ones are named cardNum + 1 and keyed from 1, e.g. card 0 gets key 1.
            var name = info.DeviceName + " 023 Card ";
            var key = 1;

            var connector = info.Connector;
            if (info.IsLocal)
            {
                name += connector;
                connector += 11;
            }
            else
            {
                name += cardNum + 1;
                key += cardNum;
            }

            return this.BuildVersionData(name, StreamSite.urlList, info.CurrentVersion, info.IsLocal, connector, info.DaisyChainIndex, key);
        }

        /// <summary>
        ///     Build a VersionData object for the 053 card
        /// </summary>
        /// <param name="info">Version info</param>
        /// <returns>VersionData for the device</returns>
        public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
        {
            var name = info.DeviceName + " 053 Card " + (cardNum + 1);
            // 053 keys start at 3, so card 0 gets 3 and card 1 gets 4, after the 023 keys 1 and 2;
            // the 041 card uses key 0.
            var key = 3 + cardNum;
            return this.BuildVersionData(name, StreamSite.parentVersion, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, key);
        }

        /// <summary>
        ///     Build a VersionData object for the 041 card
        /// </summary>
        /// <param name="info">Version info</param>
        /// <returns>VersionData for the device</returns>
        public VersionData Get041VersionData(VersionedComponentInfo info)
        {
            var name = info.DeviceName + " 041 Card";
            return this.BuildVersionData(name, StreamSite.cancelInitialized, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, 0);
        }

        /// <summary>
        ///     Build a VersionData object for a card
        /// </summary>
        /// <param name="name">Card name</param>
        /// <param name="component">Versioned component of the card</param>
        /// <param name="installedVersion">Current version</param>
        /// <param name="isLocal">Was local device</param>
        /// <param name="connector">Connector number</param>
        /// <param name="daisyChainIndex">Daisy chain index of this device</param>
        /// <param name="key">Card key</param>
        /// <returns>VersionData for the device</returns>
        private VersionData BuildVersionData(string name, StreamSite component, int installedVersion, bool isLocal, int connector, int daisyChainIndex, int key)
        {
            // Checks run in order: a missing required version, then a missing installed version,
            // then equality; only the remaining case allows updating.
            var currentVersion = string.Empty;
            var latestVersion = string.Empty;
            // A required version of 0 means the version file could not be read.
            var nextVersion = AssemblyConverter.LoadControl(component);
            if (nextVersion == 0)
            {
                return new VersionData(name, currentVersion, latestVersion, "Error: Missing update file", false, connector, daisyChainIndex, key);
            }
            latestVersion = nextVersion.ToString(CultureInfo.InvariantCulture);

            if (installedVersion == 0)
            {
                return new VersionData(name, currentVersion, latestVersion, "Error: No current version", false, connector, daisyChainIndex, key);
            }
            currentVersion = installedVersion.ToString(CultureInfo.InvariantCulture);

            if (installedVersion == nextVersion)
            {
                return new VersionData(name, currentVersion, latestVersion, "Up to date", false, connector, daisyChainIndex, key);
            }

            // Local and remote cards currently get the same prompt.
            if (isLocal)
            {
                return new VersionData(name, currentVersion, latestVersion, "Press and hold button to start update (refer to install notes)", true, connector, daisyChainIndex, key);
            }

            return new VersionData(name, currentVersion, latestVersion, "Press and hold button to start update (refer to install notes)", true, connector, daisyChainIndex, key);
        }

        #endregion
    }
}
