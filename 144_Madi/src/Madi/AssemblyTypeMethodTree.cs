/*
 * Builds a MADI port's display name as an optional host name, then "Port ", then a one-based
 * number; the ungrouped and grouped cases differ only in where that host name and number come
 * from.
 */
using System.Text;
using PRIRORA.BulkIO;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;

namespace Madi
{
    class AssemblyTypeMethodTree: IMadiPortEnvironment
    {
        #region IMadiPortEnvironment Members

        /// <summary>
        /// This makes sure that Ports created in different common location, will nonetheless
        /// produce identical ports. 
        /// </summary>
        public string GetPortName(int indexOnHost, string hostName, bool grouped, int hostGroupedIndex)
        {
            StringBuilder sb = new StringBuilder();
            // Ungrouped: hostName "Mixer" with indexOnHost 0 gives "Mixer Port 1"; a null or empty
            // host name gives just "Port 1".
            if (grouped == false)
            {
                if (string.IsNullOrEmpty(hostName)==false)
                {
                    sb.Append(hostName).Append(" ");
                }

                sb.Append("Port ").Append(indexOnHost + 1);
            }
            else
            {
                // Grouped: hostGroupedIndex is made regular relative to the crosspoint card, then
                // mapped to a card number whose host name replaces hostName.
                int perMadiXPointCard =
                    GroupedMadiBufferCardHelper.PerMadiCardToGroupCardNumber(
                        AssignerRegularityHelper.ToRegular(
                            AssignerRegularity.FourPortMadiCardRelativeToXPointCard, hostGroupedIndex));
                string cardHostName = GroupedMadiBufferCardHelper.GetHostName(
                            perMadiXPointCard);

                if (string.IsNullOrEmpty(cardHostName) == false)
                {
                    sb.Append(cardHostName).Append(" ");
                }
                sb.Append("Port ");
                // The number combines hostGroupedIndex with indexOnHost through the helper, rather
                // than using indexOnHost alone.
                int madiRegular = GroupedMadiBufferCardHelper.GetGroupedPortIndex(hostGroupedIndex, indexOnHost);
                sb.Append(madiRegular + 1);
            }

            return sb.ToString();
        }
        #endregion 
     }
}
