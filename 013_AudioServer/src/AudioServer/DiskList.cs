using System;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	public static class DiskList
	{
		public static void LoadMenuItem(
			this BulkIOPort port,
			out AssignerRegularity regularity,
			out int cardNumber,
			out int portNumber)
		{
			regularity = port.Regularity;
			// Card and port numbers are one-based, so the first card's first port yields card 1,
			// port 1.
			cardNumber = port.HostCard.Index + 1;
			portNumber = port.IndexOnCard + 1;
		}
	}
}
