/*
 * Event data carrying one port number, which is asserted on construction to be among the regular
 * values for AssignerRegularity.PerBlacklightCard.
 */
using System;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DualDomainRouting
{
	public class BlacklightPortEventArgs : EventArgs
	{
		private readonly int portNumber;

		public BlacklightPortEventArgs(int portNumber)
		{
			PriroraAssert.Assert(AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard).Contains(portNumber));
			this.portNumber = portNumber;
		}

		public int PortNumber
		{
            get
			{
				return portNumber;
			}
		}
	}
}
