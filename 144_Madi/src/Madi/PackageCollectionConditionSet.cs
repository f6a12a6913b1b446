/*
 * Builds MADI port display names: an optional host name, then "Port " and a one-based number,
 * taken from the host index or, for grouped ports, from helper-resolved group values.
 */
using System.Text;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.ConditionExpressions;
using PRIRORA.Utils.Attributes;

namespace Madi
{
    #region PackageCollectionConditionSet
    class PackageCollectionConditionSet : IMadiPortEnvironment
    {
        public PackageCollectionConditionSet()
        {

        }

        public string GetPortName(int indexOnHost, string hostName, bool grouped, int hostGroupedIndex)
        {
            var sb = new StringBuilder();
            if (!grouped)
            {
                if (!string.IsNullOrEmpty(hostName))
                    sb.Append(hostName).Append(" ");

                // The index is zero-based, so index 0 with host name "A" gives "A Port 1"; an
                // empty host name gives just "Port 1".
                sb.Append("Port ").Append(indexOnHost + 1);
            }
            else
            {
                // Grouped ports ignore the hostName argument; the prefix comes from the assigner
                // derived from hostGroupedIndex.
                var hostGroupAssigner = GroupedMadiBufferCardHelper.PerMadiCardToGroupCardNumber(AssignerRegularityHelper.ToRegular(AssignerRegularity.PathDirection, hostGroupedIndex));
                var hostGroupName = GroupedMadiBufferCardHelper.GetHostName(hostGroupAssigner);

                if (!string.IsNullOrEmpty(hostGroupName))
                    sb.Append(hostGroupName).Append(" ");

                sb.Append("Port ");
                var grpIndex = GroupedMadiBufferCardHelper.GetGroupedPortIndex(hostGroupedIndex, indexOnHost);

                // One is added here too, so the grouped index is treated as zero-based.
                sb.Append(grpIndex + 1);
            }
            return sb.ToString();
        }
    }
    #endregion
}
