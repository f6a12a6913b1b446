/*
 * Builds VersionData rows for the 023, 053 and 041 IO cards by comparing each card's reported
 * firmware version with the one from RequiredVersionsCatalogue. Each public method works out a
 * display name and two address bytes for its card type. It then hands them, with the chain index,
 * to GetVersionData, which chooses the status text. The class holds no state.
 */
using System.Globalization;
using PRIRORA.TalbeVik.IO;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Instances of this (stateless) class create VersionData objects for
    /// the firmware versions of the IO cards.
    /// </summary>
    internal class Aspect : IBuildsFirmwareVersionData
    {
        public Aspect()
        {
            // No state.
        }

        public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
        {
            var deviceName = info.DeviceName + " 023 Card ";

            // Local 023 cards are named by connector and shift the connector by 31, while remote
            // cards are named cardNum + 1 and offset the first byte instead. For example, local
            // connector 2 gives bytes (1, 33), and remote cardNum 1 gives (2, connector).
            var firstByte = 1;
            var secondByte = info.Connector;
            if (info.IsLocal)
            {
                // The name is built before the += 31 below, so it shows the unshifted connector.
                deviceName += secondByte.ToString();
                secondByte += 31;
            }
            else
            {
                deviceName += (cardNum + 1);
                firstByte += cardNum;
            }

            return this.GetVersionData(
                deviceName,
                VersionedComponent.Card023,
                info.CurrentVersion,
                info.IsLocal,
                secondByte,
                info.DaisyChainIndex,
                firstByte);
        }

        public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
        {
            var deviceName = info.DeviceName + " 053 Card " + (cardNum + 1);
            // 053 cards start their first byte at 3, so cardNum 0 gives 3 and cardNum 1 gives 4.
            var firstByte = 3 + cardNum;
            return this.GetVersionData(
                deviceName, VersionedComponent.Card053,
                info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, firstByte);
        }

        public VersionData Get041VersionData(VersionedComponentInfo info)
        {
            var deviceName = info.DeviceName + " 041 Card";
            // The 041 card always uses 0 as its first byte and puts no card number in its name.
            return this.GetVersionData(
                deviceName, VersionedComponent.Card041,
                info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, 0);
        }

        private VersionData GetVersionData(
            string deviceName,
            VersionedComponent component,
            int currentVersion,
            bool isLocal,
            int secondByte,
            int chainIndex,
            int firstByte)
        {
            var currentVersionString = string.Empty;
            var requiredVersionString = string.Empty;

            var requiredVersion = RequiredVersionsCatalogue.GetRequiredVersion(component);
            // A required version of 0 counts as a missing update file and is checked first, so
            // both version strings stay empty.
            if (requiredVersion == 0)
            {
                return new VersionData(
                    deviceName, currentVersionString, requiredVersionString, "Error: Missing update file",
                    false, secondByte, chainIndex, firstByte);
            }

            requiredVersionString = requiredVersion.ToString(CultureInfo.InvariantCulture);

            // A reported version of 0 means no current version, and only the required string is
            // filled.
            if (currentVersion == 0)
            {
                return new VersionData(
                    deviceName, currentVersionString, requiredVersionString, "Error: No current version",
                    false, secondByte, chainIndex, firstByte);
            }

            currentVersionString = currentVersion.ToString(CultureInfo.InvariantCulture);

            // Any other difference, older or newer, falls through to the update prompt, the only
            // result passing true to VersionData.
            if (currentVersion == requiredVersion)
            {
                return new VersionData(
                    deviceName, currentVersionString, requiredVersionString, "Up to date",
                    false, secondByte, chainIndex, firstByte);
            }

            return new VersionData(
                    deviceName, currentVersionString, requiredVersionString,
                    "Press and hold button to start update (refer to install notes)",
                    true, secondByte, chainIndex, firstByte);
        }
    }
}
