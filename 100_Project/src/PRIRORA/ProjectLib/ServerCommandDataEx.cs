/*
 * Builds one ClientParticipantData per target client of a command, in list order, casting each
 * uint NetworkIndex to int.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
	public static class ServerCommandDataEx
	{
		public static List<ClientParticipantData> GetParticipantData( this ServerCommandData data )
		{
			return data.TargetClientDetails.Select(x=>new ClientParticipantData(x.Type, (int)x.NetworkIndex, x.IpAddress, x.NetworkGroup, x.MachineName)).ToList();
		}
	}
}
