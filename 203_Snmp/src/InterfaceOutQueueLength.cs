/*
 * Serves one interface's outbound queue length as a Gauge32, because a queue length can rise and
 * fall rather than only count up. The value is read fresh on every get, and writes are refused.
 */
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	internal sealed class InterfaceOutQueueLength : ScalarObject
	{
		public InterfaceOutQueueLength(int index, NetworkInterface networkInterface) : base("1.3.6.1.2.1.2.2.1.21.{0}", index)
		{
			this.networkInterface = networkInterface;
		}

		public override ISnmpData Data
		{
			get
			{
				return new Gauge32(networkInterface.GetIPStatistics().OutputQueueLength);
			}

			set
			{
				throw new AccessFailureException();
			}
		}

		private readonly NetworkInterface networkInterface;
	}
}
