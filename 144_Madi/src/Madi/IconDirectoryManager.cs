/*
 * Builds a port display label from an optional host name, the word Port and a one-based port
 * number, using grouped-card helpers when the port is grouped.
 */
using System.Text;

using PRIRORA.BulkIO;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;

namespace Madi
{
  internal class IconDirectoryManager : IMadiPortEnvironment {
    public IconDirectoryManager() : base() {
    }

    public string GetPortName(int indexOnHost, string hostName, bool grouped, int hostGroupedIndex) {
      StringBuilder stringBuilder = new StringBuilder();
      if (!grouped) {
        if (!string.IsNullOrEmpty(hostName))
          stringBuilder.Append(hostName).Append(" ");
        // The index is zero-based, so host "A" with indexOnHost 0 gives "A Port 1".
        stringBuilder.Append("Port ").Append(indexOnHost + 1);
      }
      else {
        // The hostName argument is ignored here, and the name is derived from hostGroupedIndex
        // instead.
        string hostName1 = GroupedMadiBufferCardHelper.GetHostName(GroupedMadiBufferCardHelper.PerMadiCardToGroupCardNumber(AssignerRegularityHelper.ToRegular(AssignerRegularity.IsHigherOnStartup, hostGroupedIndex)));
        if (!string.IsNullOrEmpty(hostName1))
          stringBuilder.Append(hostName1).Append(" ");
        stringBuilder.Append("Port ");
        int groupedPortIndex = GroupedMadiBufferCardHelper.GetGroupedPortIndex(hostGroupedIndex, indexOnHost);
        stringBuilder.Append(groupedPortIndex + 1);
      }
      return stringBuilder.ToString();
    }
  }
}
