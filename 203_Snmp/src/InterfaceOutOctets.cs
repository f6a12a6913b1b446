/*
 * Serves one interface's outbound octet counter from BytesSent in its IP statistics. The
 * statistics are read on every get, so the value is always current, and SNMP sets are rejected
 * with AccessFailureException.
 */
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	internal sealed class InterfaceOutOctets : ScalarObject
	{
		public InterfaceOutOctets(int index, NetworkInterface networkInterface) : base("1.3.6.1.2.1.2.2.1.16.{0}", index)
		{
			this.networkInterface = networkInterface;
		}

		public override ISnmpData Data
		{
			get
			{
				return new Counter32(networkInterface.GetIPStatistics().BytesSent);
			}

			set
			{
				throw new AccessFailureException();
			}
		}

		private readonly NetworkInterface networkInterface;
	}
}
