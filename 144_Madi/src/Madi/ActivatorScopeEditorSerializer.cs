using System.Text;

using PRIRORA.BulkIO;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;

namespace Madi
{
    /// <summary>
    /// Defines the <see cref="ActivatorScopeEditorSerializer" />.
    /// </summary>
	internal class ActivatorScopeEditorSerializer : IMadiPortEnvironment
    {
        /// <summary>
        /// Gets a string fit for human viewing that represents the specified port.
        /// </summary>
        /// <param name="indexOnHost">Zero based index of the port on its host.</param>
        /// <param name="hostName">Name of the host board.</param>
        /// <param name="grouped">if set to <c>true</c> the port is from a grouped Port card.</param>
        /// <param name="hostGroupedIndex">Zero based index of the host's grouped index.</param>
        /// <returns>
        /// A string in this format "hostName Port hostIndexPort + 1" or
        /// a string in this format "hostName Port PortIndexOverall" if the port was grouped
        /// </returns>
        public string GetPortName(int indexOnHost, string hostName, bool grouped, int hostGroupedIndex)
        {
            StringBuilder sb = new StringBuilder();
            if (!grouped)
            {
                // A null or empty host name yields just "Port N", with no leading space.
                if (!string.IsNullOrEmpty(hostName))
                {
                    sb.Append(hostName).Append(" ");
                }
                // Index 0 shows as "Port 1", index 2 as "Port 3".
                sb.Append("Port ").Append(indexOnHost + 1);
            }
            else
            {
                // The grouped index is first converted to the regular MADI-card form, then mapped
                // to the group's card number, which selects the group name.
                var perCardGroupedIndex = GroupedMadiBufferCardHelper.PerMadiCardToGroupCardNumber(AssignerRegularityHelper.ToRegular(AssignerRegularity.MadiCard, hostGroupedIndex));
                string gName = GroupedMadiBufferCardHelper.GetHostName(perCardGroupedIndex);
                if (!string.IsNullOrEmpty(gName))
                {
                    sb.Append(gName).Append(" ");
                }
                sb.Append("Port ");
                // The displayed number counts across the whole group, so ports on a later card in
                // the group continue from the earlier cards rather than restarting at 1.
                var index = GroupedMadiBufferCardHelper.GetGroupedPortIndex(hostGroupedIndex, indexOnHost);
                sb.Append(index + 1);
            }
            return sb.ToString();
        }
    }
}
