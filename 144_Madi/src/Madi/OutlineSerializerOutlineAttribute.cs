/*
 * Builds display names for MADI ports through the IMadiPortEnvironment interface. Ungrouped ports
 * use the caller's host name and a one-based port number, while grouped ports take both the host
 * name and the port index from the grouped-card helpers.
 */
using System.Text;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;

namespace Madi
{
    internal class OutlineSerializerOutlineAttribute : PRIRORA.BulkIO.IMadiPortEnvironment
    {

        public OutlineSerializerOutlineAttribute()
        {

        }

        #region IMadiPortEnvironment Members
        public string GetPortName(int indexOnHost, string hostName, bool grouped, int hostGroupedIndex)
        {
            StringBuilder portNameBuilder = new StringBuilder();

            if (!grouped)
            {
                // A null or empty host name is left out, so the name begins with "Port".
                if (!string.IsNullOrEmpty(hostName))
                {
                    portNameBuilder.Append(hostName).Append(" ");
                }
                // indexOnHost is zero-based, so index 0 yields "Port 1".
                portNameBuilder.Append("Port ").Append(indexOnHost + 1);
            }
            else
            {
                // The hostName argument is ignored here; the name comes from mapping
                // hostGroupedIndex to a regular value, then to a group card number, then to that
                // card's host name.
                string groupHostName = GroupedMadiBufferCardHelper.GetHostName(GroupedMadiBufferCardHelper.PerMadiCardToGroupCardNumber(AssignerRegularityHelper.ToRegular((PRIRORA.NetworkTypes.AssignerRegularity)41, hostGroupedIndex)));
                if (!string.IsNullOrEmpty(groupHostName))
                {
                    portNameBuilder.Append(groupHostName).Append(" ");
                }
                portNameBuilder.Append("Port ");
                // The displayed number depends on both hostGroupedIndex and indexOnHost, and is
                // also shown one-based.
                int portIndex = GroupedMadiBufferCardHelper.GetGroupedPortIndex(hostGroupedIndex, indexOnHost);
                portNameBuilder.Append(portIndex + 1);
            }

            return portNameBuilder.ToString();
        }

        #endregion
    }
}
