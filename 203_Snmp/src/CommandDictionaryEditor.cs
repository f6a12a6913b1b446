/*
 * Exposes two read-only per-interface counters, outbound error packets and outbound non-unicast
 * packets, from the MIB-II interfaces table. Each get reads fresh IP statistics from the network
 * interface, and any write is rejected with AccessFailureException.
 */
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	internal sealed class InterfaceOutErrors : ScalarObject
	{
		/// <summary>
		/// The index fills the {0} slot, so index 3 serves instance 1.3.6.1.2.1.2.2.1.20.3.
		/// </summary>
		public InterfaceOutErrors(int index, NetworkInterface networkInterface) : base("1.3.6.1.2.1.2.2.1.20.{0}", index)
		{
			this.networkInterface = networkInterface;
		}

		public override ISnmpData Data
		{
			get
			{
				return new Counter32(networkInterface.GetIPStatistics().OutgoingPacketsWithErrors);
			}

			set
			{
				throw new AccessFailureException();
			}
		}

		private readonly NetworkInterface networkInterface;
	}

	internal sealed class InterfaceOutNonUnicastPackets : ScalarObject
	{
		public InterfaceOutNonUnicastPackets(int index, NetworkInterface networkInterface) : base("1.3.6.1.2.1.2.2.1.18.{0}", index)
		{
			this.networkInterface = networkInterface;
		}

		public override ISnmpData Data
		{
			get
			{
				try
				{
					// On platforms that cannot report non-unicast sends, the catch below answers
					// zero instead of failing the whole request.
					return new Counter32(networkInterface.GetIPStatistics().NonUnicastPacketsSent);
				}
				catch (System.PlatformNotSupportedException)
				{
					return new Counter32(0);
				}
			}

			set
			{
				throw new AccessFailureException();
			}
		}

		private readonly NetworkInterface networkInterface;
	}
}
