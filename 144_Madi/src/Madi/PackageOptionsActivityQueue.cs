/*
 * Builds a port display name of the form "<host> Port N" with a 1-based N, taking the host and
 * index straight from the arguments, or, for grouped ports, deriving them from the grouped buffer
 * card that hostGroupedIndex maps to.
 */
using System.ComponentModel.Composition;

using PRIRORA.Madi;
using PRIRORA.NetworkTypes;

namespace Madi
{
	/// <summary>
	/// port name service
	/// </summary>
	internal class PackageOptionsActivityQueue : PRIRORA.BulkIO.IMadiPortEnvironment
	{
		public PackageOptionsActivityQueue()
		{

		}

		public string GetPortName(int indexOnHost, string hostName, bool grouped, int hostGroupedIndex)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (!grouped)
			{
				if (!string.IsNullOrEmpty(hostName))
					stringBuilder.Append(hostName).Append(" ");
				// A zero-based indexOnHost of 0 yields "Port 1"; the host prefix and its space
				// appear only for a non-empty name.
				stringBuilder.Append("Port ").Append(indexOnHost + 1);
			}
			else
			{
				// GROUPED
				var groupedCardNumber = GroupedMadiBufferCardHelper.PerMadiCardToGroupCardNumber(AssignerRegularityHelper.ToRegular(AssignerRegularity.Grouped64Audio, hostGroupedIndex));
				var groupedCardHostName = GroupedMadiBufferCardHelper.GetHostName(groupedCardNumber);
				if (!string.IsNullOrEmpty(groupedCardHostName))
					stringBuilder.Append(groupedCardHostName).Append(" ");
				stringBuilder.Append("Port ");
				// The number comes from both indices via the helper, not from indexOnHost alone.
				int portIndexWithinHost = GroupedMadiBufferCardHelper.GetGroupedPortIndex(hostGroupedIndex, indexOnHost);
				stringBuilder.Append(portIndexWithinHost + 1);

			}
			return stringBuilder.ToString();
		}
	}
}
