/*
 * Builds VersionData rows for three kinds of card. Each Get method forms a display name and the
 * card and CPU numbers, then RebuildNode compares the card's reported version with the host's
 * update-file version for that firmware type. The checks run in a fixed order: no host version,
 * then no card version, then equal versions, then updatable. The first condition that matches
 * decides the status text and whether an update may start.
 */
using PRIRORA.TalbeVik.IO;
using PRIRORA.NetworkTypes;
using System.Globalization;

namespace AudioEngine
{
    /// <summary>
    /// Builds firmware version data.
    /// </summary>
    internal class ProcessDictionary : IBuildsFirmwareVersionData
    {
        readonly EmulatorEventArgs firmwareVersionData;

        public ProcessDictionary(EmulatorEventArgs firmwareVersionData)
        {
            this.firmwareVersionData = firmwareVersionData;
        }

        public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
        {
            var cardName = info.DeviceName + " 023 Card ";
            var hostCardNum = 1;
            var connector = info.Connector;

            // For a local card the name ends with the connector, the connector passed on is
            // shifted by 11, and the CPU offset stays 1. For example, connector 2 gives "Dev 023
            // Card 2" with 13 and 1. A remote card with cardNum 0 gives "Dev 023 Card 1" with its
            // own connector and an offset of 1.
            if (info.IsLocal)
            {
                cardName += connector;
                connector += 11;
            }
            else
            {
                cardName += (cardNum + 1);
                hostCardNum += cardNum;
            }

            return RebuildNode(cardName, FunctionProvider.childHandler, info.CurrentVersion, info.IsLocal,
                connector, info.DaisyChainIndex, hostCardNum);
        }

        public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
        {
            var cardName = info.DeviceName + " 053 Card " + (cardNum + 1);
            // The 053 CPU offsets start at 3, so cardNum 1 gives "… 053 Card 2" with offset 4. The
            // 041 card always uses offset 0.
            var cardCpuIdOffset = 3 + cardNum;

            return RebuildNode(cardName, FunctionProvider.idInstance, info.CurrentVersion, false, info.Connector,
                info.DaisyChainIndex, cardCpuIdOffset);
        }

        public VersionData Get041VersionData(VersionedComponentInfo info)
        {
            var cardName = info.DeviceName + " 041 Card";

            return RebuildNode(cardName, FunctionProvider.sessionPosition, info.CurrentVersion, false,
                info.Connector, info.DaisyChainIndex, 0);
        }

        /// <summary>
        /// The cardNum parameter receives the connector value from the callers, not their card
        /// number, and it is stored unchanged in the result.
        /// </summary>
        VersionData RebuildNode(string cardName, FunctionProvider firmwareType, int versionNumber,
            bool serialNumberOk, int cardNum, int daisyChainIndex, int cpuIdOffset)
        {
            var currentVersion = string.Empty;
            var availableVersion = string.Empty;

            var hostVersion = firmwareVersionData.AttachAssistant(firmwareType);
            // A host version of 0 is treated as a missing update file. Both version strings stay
            // empty, and the update flag is false.
            if ((hostVersion == 0))
            {
                return new VersionData(cardName, currentVersion, availableVersion, "Error: Missing update file", false, cardNum, daisyChainIndex, cpuIdOffset);
            }

            availableVersion = hostVersion.ToString(CultureInfo.InvariantCulture);

            // Work out update status
            if ((versionNumber == 0))
                return new VersionData(cardName, currentVersion, availableVersion, "Error: No current version", false, cardNum, daisyChainIndex, cpuIdOffset);

            currentVersion = versionNumber.ToString(CultureInfo.InvariantCulture);

            // Only exact equality counts as up to date. Any other nonzero card version, whether
            // lower or higher, falls through to a result with the update flag set to true.
            if (versionNumber == hostVersion)
            {
                return new VersionData(cardName, currentVersion, availableVersion, "Up to date", false, cardNum, daisyChainIndex, cpuIdOffset);
            }

            return serialNumberOk
                ? new VersionData(cardName, currentVersion, availableVersion, "Press and hold button to start update (refer to install notes)", true, cardNum, daisyChainIndex, cpuIdOffset)
                : new VersionData(cardName, currentVersion, availableVersion, "Press and hold button to start update (refer to install notes)", true, cardNum, daisyChainIndex, cpuIdOffset);
        }
    }
}
