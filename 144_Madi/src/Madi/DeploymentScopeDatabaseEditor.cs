/*
 * Builds a display label for a MADI port in the form "<host> Port N", where N is one-based.
 * Ungrouped ports use the caller's host name and index directly. Grouped ports ignore the passed
 * host name and derive both the host name and the port number from the grouped index through
 * GroupedMadiBufferCardHelper.
 */
using PRIRORA.BulkIO;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using System.Text;

namespace Madi
{
    internal class DeploymentScopeDatabaseEditor : PRIRORA.BulkIO.IMadiPortEnvironment
    {
        public DeploymentScopeDatabaseEditor()
        {
        }

        public string GetPortName(int indexOnHost, string hostName, bool grouped, int hostGroupedIndex)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (!grouped)
            {
                if (!string.IsNullOrEmpty(hostName))
                {
                    stringBuilder.Append(hostName).Append(" ");
                }
                stringBuilder.Append("Port ");
                // Converts the zero-based index to one-based, so index 0 prints as "Port 1".
                stringBuilder.Append(indexOnHost + 1);
            }
            else
            {
                // The grouped index is converted with AssignerRegularityHelper.ToRegular for
                // DEVICE, then mapped to a group card number, whose host name replaces the
                // caller's.
                string hostName2 = GroupedMadiBufferCardHelper.GetHostName(GroupedMadiBufferCardHelper.PerMadiCardToGroupCardNumber(AssignerRegularityHelper.ToRegular(AssignerRegularity.DEVICE, hostGroupedIndex)));
                if (!string.IsNullOrEmpty(hostName2))
                {
                    stringBuilder.Append(hostName2).Append(" ");
                }
                stringBuilder.Append("Port ");
                // The printed number comes from combining the grouped index with the per-host
                // index, not from indexOnHost alone.
                int groupedPortIndex = GroupedMadiBufferCardHelper.GetGroupedPortIndex(hostGroupedIndex, indexOnHost);
                stringBuilder.Append(groupedPortIndex + 1);
            }
            return stringBuilder.ToString();
        }
    }
}
