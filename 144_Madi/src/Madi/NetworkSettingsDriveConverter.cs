/*
 * Builds the display name of a MADI port for a host, such as "A Port 6". For an ungrouped port the
 * name is the optional host name followed by the 1-based index on the host. For a grouped port,
 * hostGroupedIndex is converted to a per-card regular, then to a group card number, which gives
 * the host letter. The port number comes from GroupedMadiBufferCardHelper, which shifts ports on
 * the second card of a pair.
 */
using PRIRORA.IODevice;
using System;
using System.Text;
using PRIRORA.BulkIO;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;

namespace Madi
{
    internal class NetworkSettingsDriveConverter : IMadiPortEnvironment
    {
        public string GetPortName(int indexOnHost, string hostName, bool grouped, int hostGroupedIndex)
        {
            var nameBuilder = new StringBuilder();
            if(!grouped)
            {
                if(!String.IsNullOrEmpty(hostName))
                {
                    nameBuilder.Append(hostName).Append(" ");
                }
                nameBuilder.Append("Port ").Append(indexOnHost + 1);
            }
            else
            {
                // The host letter depends only on hostGroupedIndex. An empty result leaves the
                // name starting with "Port".
                var hostGroupedName = GroupedMadiBufferCardHelper.GetHostName(GroupedMadiBufferCardHelper.PerMadiCardToGroupCardNumber(AssignerRegularityHelper.ToRegular(AssignerRegularity.PerMadiCard, hostGroupedIndex)));
                if(!String.IsNullOrEmpty(hostGroupedName))
                {
                    nameBuilder.Append(hostGroupedName).Append(" ");
                }
                nameBuilder.Append("Port ");
                // For example, hostGroupedIndex 1 and indexOnHost 2 give grouped index 6, which is
                // shown as "Port 7".
                var myGroupedPortIndex = GroupedMadiBufferCardHelper.GetGroupedPortIndex(hostGroupedIndex, indexOnHost);

                nameBuilder.Append(myGroupedPortIndex + 1);
            }

            return nameBuilder.ToString();
        }
    }
}
