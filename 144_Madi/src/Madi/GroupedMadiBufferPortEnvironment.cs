/*
 * Builds a display name for a MADI port. An ungrouped port gets its host name and its 1-based
 * index on that host. A grouped port gets the group card's host name and a 1-based port index
 * computed from the group.
 */
using PRIRORA.BulkIO;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using System.Text;

namespace Madi {
    class GroupedMadiBufferPortEnvironment : IMadiPortEnvironment {
        public string GetPortName(int indexOnHost, string hostName, bool grouped, int hostGroupedIndex) {
            var result = new StringBuilder();
            if(!grouped) {
                if(!string.IsNullOrEmpty(hostName)) {
                    result.Append(hostName).Append(" ");
                }
                // The index is shown 1-based: indexOnHost 2 on host "A" gives "A Port 3", and an
                // empty host name gives just "Port 3".
                result.Append("Port ").Append(indexOnHost + 1);
            } else {
                // The grouped index is converted with the CollectionItemStep regularity, then
                // mapped to a group card number whose host name is looked up.
                var groupHostName = GroupedMadiBufferCardHelper.GetHostName(GroupedMadiBufferCardHelper.PerMadiCardToGroupCardNumber(AssignerRegularityHelper.ToRegular(AssignerRegularity.CollectionItemStep, hostGroupedIndex)));
                if(!string.IsNullOrEmpty(groupHostName)) {
                    result.Append(groupHostName).Append(" ");
                }
                result.Append("Port ");
                // The port number comes from the grouped index combined with indexOnHost, so it
                // can differ from indexOnHost itself.
                var port = GroupedMadiBufferCardHelper.GetGroupedPortIndex(hostGroupedIndex, indexOnHost);
                result.Append(port + 1);
            }
            return result.ToString();
        }
    }
}
