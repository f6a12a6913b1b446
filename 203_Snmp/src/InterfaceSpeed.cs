/*
 * Serves one interface's speed as a Gauge32, read from NetworkInterface.Speed on every get.
 */
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	internal sealed class InterfaceSpeed : ScalarObject
	{
		public InterfaceSpeed(int index, NetworkInterface networkInterface) : base("1.3.6.1.2.1.2.2.1.5.{0}", index)
		{
			this.networkInterface = networkInterface;
		}

		public override ISnmpData Data
		{
			get
			{
				try
				{
					// Platforms that cannot report speed throw PlatformNotSupportedException, and
					// the catch then answers 0 so the SNMP request still succeeds.
					return new Gauge32(networkInterface.Speed);
				}
				catch (System.PlatformNotSupportedException)
				{
					return new Gauge32(0);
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
