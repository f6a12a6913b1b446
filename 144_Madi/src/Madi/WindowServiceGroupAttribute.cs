/*
 * Builds display names for Madi ports, such as "Host Port 3". Ungrouped ports use the given host
 * name and index; grouped ports get both the host name and the port index from
 * GroupedMadiBufferCardHelper.
 */
using System.Diagnostics.Contracts;
using System.Text;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;

namespace Madi
{
	class WindowServiceGroupAttribute : IMadiPortEnvironment
	{
		public WindowServiceGroupAttribute()
		{
		}
		public string GetPortName(
			int indexOnHost,
			string hostName,
			bool grouped,
			int hostGroupedIndex)
		{
			var str = new StringBuilder();
			if (!grouped)
			{
				// On a non grouped device, include the host name if
				// we have one. Then make up a port name.
				if (!string.IsNullOrEmpty(hostName))
				{
					// A null or empty host name leaves only "Port N", with no leading space.
					str.Append(hostName).Append(" ");
				}
				// indexOnHost is zero-based, so 0 becomes "Port 1".
				str.Append("Port ").Append(indexOnHost + 1);
			}
			else
			{
				// hostName is ignored here; the group card's host name is looked up from
				// hostGroupedIndex instead.
				var groupedBufferCardNumber =
					GroupedMadiBufferCardHelper.PerMadiCardToGroupCardNumber(
						AssignerRegularityHelper.ToRegular(
							AssignerRegularity.Port, hostGroupedIndex));

				var groupHostname =
					GroupedMadiBufferCardHelper.GetHostName(groupedBufferCardNumber);

				if (!string.IsNullOrEmpty(groupHostname))
				{
					str.Append(groupHostname).Append(" ");
				}

				str.Append("Port ");
				// The number shown is the port's place within the grouped host, not indexOnHost
				// itself.
				var portOnGroupedHost = GroupedMadiBufferCardHelper.GetGroupedPortIndex(hostGroupedIndex, indexOnHost);
				str.Append(portOnGroupedHost + 1);
			}
			return str.ToString();
		}
	}
}
